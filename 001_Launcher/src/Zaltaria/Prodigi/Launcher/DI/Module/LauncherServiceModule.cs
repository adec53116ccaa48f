using Prism.Ioc;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.DI;

namespace Zaltaria.Prodigi.Launcher.DI.Module
{
    /// <summary>
    /// Registers the launcher's own services.
    /// </summary>
    public sealed class LauncherServiceModule : IProdigiModule
    {
        public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            containerRegistry.RegisterSingleton<IAppInitializationService, LicenseShortcutService>();
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
        }
    }
}
