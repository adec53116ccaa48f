/*
 * Windows-specific main window view model that passes every dependency unchanged to the shared
 * launcher base. When the window is activated, it runs each module's full RegisterTypes against
 * the container locator's container, the second stage after App.RegisterTypes registered only
 * essential types. The base activation logic runs only after all of these registrations are done.
 */
using Zaltaria.Prodigi.Launcher.DI.Module;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.DI.Module;
using Zaltaria.Prodigi.ProdigiCommon.Service;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Zaltaria.Prodigi.ProdigiCommon;
using Prodigi.Grpc.Service.DI;
using Prodigi.Grpc.Service.Helper;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;

namespace Zaltaria.Prodigi.Launcher.Windows.ViewModels
{
    public sealed class MainWindowViewModel : LauncherBaseMainWindowViewModel
    {
        /// <summary>
        /// Adds no state of its own; every argument is forwarded in the order the base constructor
        /// takes it.
        /// </summary>
        public MainWindowViewModel(IRegionManager regionManager,
            IConfiguration configuration,
            IEventAggregator eventAggregator,
            ISettingsHelper settingsHelper,
            IAppInitializationService appInitializationService,
            IProdigiTtsServiceClient prodigiTtsServiceClient,
            IProdigiHotKeyService prodigiHotKeyService,
            IPackageManagerService packageManager,
            ProdigiFocusDispatcher prodigiFocusDispatcher) : base(
                regionManager, configuration, eventAggregator, settingsHelper, appInitializationService, prodigiTtsServiceClient,
                prodigiHotKeyService, packageManager, prodigiFocusDispatcher)
        { }
        /// <summary>
        /// The module order matches App.RegisterTypes, and each module receives the same headless
        /// flag the application started with.
        /// </summary>
        protected override void OnWindowActivated()
        {
            ProdigiCommonModule.RegisterTypes(ContainerLocator.Current, BasePrismApplication.IsRunningInHeadlessMode);
            ProdigiCommonWindowsModule.RegisterTypes(ContainerLocator.Current, BasePrismApplication.IsRunningInHeadlessMode);
            LauncherDatabaseModule.RegisterTypes(ContainerLocator.Current, BasePrismApplication.IsRunningInHeadlessMode);
            LauncherRegionManagerModule.RegisterTypes(ContainerLocator.Current, BasePrismApplication.IsRunningInHeadlessMode);
            LauncherServiceModule.RegisterTypes(ContainerLocator.Current, BasePrismApplication.IsRunningInHeadlessMode);
            TendukeModule.RegisterTypes(ContainerLocator.Current, BasePrismApplication.IsRunningInHeadlessMode);
            GrpcServiceModule.RegisterTypes(ContainerLocator.Current, BasePrismApplication.IsRunningInHeadlessMode);
            // Called last, so anything the base resolves during activation can use the
            // registrations made above.
            base.OnWindowActivated();
        }
    }
}
