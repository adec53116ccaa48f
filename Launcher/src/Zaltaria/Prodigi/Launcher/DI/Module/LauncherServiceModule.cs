/*
 * Registers the launcher's services with the Prism container, all as singletons. The essential
 * step adds the initialization service and the package manager. The full step adds the menu
 * mapper, email, crash log and settings export services.
 */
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
            // A request for IAppInitializationService yields LicenseShortcutService, which is
            // available from the essential step onward.
            containerRegistry.RegisterSingleton<IAppInitializationService, LicenseShortcutService>();
            containerRegistry.RegisterSingleton<Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces.IPackageManagerService, Zaltaria.Prodigi.Launcher.Service.PackageManagerService>();
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            // A request for the base type MenuMapperLauncher yields the Windows subclass, so
            // callers that depend on the base get that subclass's behaviour.
            containerRegistry.RegisterSingleton<Zaltaria.Prodigi.Launcher.Mappers.MenuMapperLauncher, Zaltaria.Prodigi.Launcher.Windows.MenuMapperLauncherWindows>();
            containerRegistry.RegisterSingleton<Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces.IEmailService, Zaltaria.Prodigi.ProdigiCommon.Service.EmailService>();
            containerRegistry.RegisterSingleton<ICrashLogsService, Zaltaria.Prodigi.Launcher.Service.CrashLogsService>();
            containerRegistry.RegisterSingleton<ISettingsExportService, SettingsExportService>();
        }
    }
}
