/*
 * Registers the licence sign-in and trial services with the Prism container as singletons. The
 * essential step adds only the external time service. The full step adds the session controller,
 * the licence client with its two interfaces, and the trial service, so each interface resolves to
 * one shared instance.
 */
using Prism.Ioc;
using Zaltaria.Prodigi.Launcher.Models.LMS;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

/// <summary>
/// Registers the licence sign-in and the trial.
/// </summary>
public sealed partial class TendukeModule
{
    public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
    {
        containerRegistry.RegisterSingleton<IExternalDateTimeService, ExternalDateTimeService>();
    }

    public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
    {
        containerRegistry.RegisterSingleton<ITendukeSession, TendukeAuthController>();
        // One client serves both interfaces.
        containerRegistry.RegisterSingleton<LicenseAuthClient>();
        // These factories run at first resolve and ask ContainerLocator.Current for the concrete
        // LicenseAuthClient singleton. So they depend on the container having been set as current
        // by then, and both interfaces reach that one instance.
        containerRegistry.RegisterSingleton<ILauncherAuthClient>(() => ContainerLocator.Current.Resolve<LicenseAuthClient>());
        containerRegistry.RegisterSingleton<IAuthClient>(() => ContainerLocator.Current.Resolve<LicenseAuthClient>());
        containerRegistry.RegisterSingleton<ITrialService, TrialService>();
    }
}
