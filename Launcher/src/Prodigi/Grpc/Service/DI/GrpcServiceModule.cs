/*
 * Registers the launcher's gRPC pieces in the Prism container, each as a singleton. The first
 * method maps five client interfaces to their implementations; the second adds the five services
 * by their concrete types and LauncherGrpcHost as the IGrpcStarterService.
 */
using Prism.Ioc;
using Zaltaria.Prodigi.Grpc.Service.Services;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Windows;
using Zaltaria.Prodigi.ProdigiCommon.DI;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;

namespace Prodigi.Grpc.Service.DI
{
    /// <summary>Registers the gRPC clients (at start) and the services with their host (once the window is activated).</summary>
    public sealed class GrpcServiceModule : IProdigiModule
    {
        public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            // As singletons, every resolution of a client interface returns the same instance for
            // the container's life.
            containerRegistry.RegisterSingleton<IProdigiGrpcEventBusClient, ProdigiGrpcEventBusClient>();
            containerRegistry.RegisterSingleton<IProdigiSettingServiceClient, ProdigiSettingServiceClient>();
            containerRegistry.RegisterSingleton<IProdigiTtsServiceClient, ProdigiTtsServiceClient>();
            containerRegistry.RegisterSingleton<IProdigiLicenseAuthServiceClient, ProdigiLicenseAuthServiceClient>();
            containerRegistry.RegisterSingleton<IProdigiFeatureLockServiceClient, ProdigiFeatureLockServiceClient>();
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            containerRegistry.RegisterSingleton<EventBusService>();
            containerRegistry.RegisterSingleton<SettingService>();
            containerRegistry.RegisterSingleton<TtsService>();
            containerRegistry.RegisterSingleton<LicenseAuthService>();
            containerRegistry.RegisterSingleton<FeatureLockService>();
            // Registered as a singleton under its interface, so all consumers of
            // IGrpcStarterService share one LauncherGrpcHost.
            containerRegistry.RegisterSingleton<IGrpcStarterService, LauncherGrpcHost>();
        }
    }
}
