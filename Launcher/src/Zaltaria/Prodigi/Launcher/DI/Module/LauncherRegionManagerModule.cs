using Prism.Ioc;
using Zaltaria.Prodigi.ProdigiCommon.DI;

namespace Zaltaria.Prodigi.Launcher.DI.Module
{
    /// <summary>
    /// Registers the views that the launcher's regions navigate to, by their type names.
    /// </summary>
    public sealed class LauncherRegionManagerModule : IProdigiModule
    {
        public static void RegisterEssentialTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            containerRegistry.RegisterForNavigation<Zaltaria.Prodigi.Launcher.Views.LicenseAgreementView, Zaltaria.Prodigi.Launcher.Windows.ViewModels.WindowLicenseAgreementViewModel>("LicenseAgreementView");
        }

        public static void RegisterTypes(IContainerRegistry containerRegistry, bool isRunningInHeadlessMode)
        {
            containerRegistry.RegisterForNavigation<Zaltaria.Prodigi.Launcher.Views.MenuSettingsView>("MenuSettingsView");
            containerRegistry.RegisterForNavigation<Zaltaria.Prodigi.ProdigiCommon.Views.ButtonBanner.ButtonBannerView>("ButtonBannerView");
            // One banner shared by the banner region and the settings menu.
            containerRegistry.RegisterSingleton<Zaltaria.Prodigi.ProdigiCommon.ViewModels.ButtonBannerViewModel>();
        }
    }
}
