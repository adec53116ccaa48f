/*
 * Starts the Windows launcher as a Prism application on Avalonia, using a DryIoc container.
 * Initialize loads the JSON configuration into the static Configuration property, loads the XAML
 * and installs the ReactiveUI exception handler before handing control to the base class. The
 * remaining overrides are Prism hooks the base calls during startup: they register container
 * types, map views to view models, add a region behavior and resolve the main window as the shell.
 * On desktop exit, the exit handler stops the background services that are registered, disposes
 * the window, shuts down NLog and forces garbage collection.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using Zaltaria.Prodigi.Common.Windows;
using Zaltaria.Prodigi.Launcher.DI.Module;
using Zaltaria.Prodigi.Launcher.Service.Interfaces;
using Zaltaria.Prodigi.Launcher.Service.Workspace;
using Zaltaria.Prodigi.Launcher.ViewModels;
using Zaltaria.Prodigi.Launcher.Views;
using Zaltaria.Prodigi.Launcher.Windows.Views;
using Zaltaria.Prodigi.ProdigiCommon;
using Zaltaria.Prodigi.ProdigiCommon.DI.Module;
using Zaltaria.Prodigi.ProdigiCommon.Prism.Behaviors;
using Zaltaria.Prodigi.ProdigiCommon.Service.Interfaces;
using Zaltaria.Prodigi.ProdigiCommon.Utils;
using Microsoft.Extensions.Configuration;
using Prism.DryIoc;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Zaltaria.Prodigi.ProdigiCommon.Views.ButtonBanner;
using Zaltaria.Prodigi.ProdigiCommon.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Converters;
using Zaltaria.Prodigi.Launcher.Windows.ViewModels;
using Zaltaria.Prodigi.ProdigiCommon.Wrappers.Systems;
using Zaltaria.Prodigi.ProdigiCommon.Views;
using System;
using System.Reactive.Linq;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Prodigi.Grpc.Service.DI;
using ReactiveUI;

namespace Zaltaria.Prodigi.Launcher.Windows
{
    public sealed partial class App : BasePrismApplication
    {
        /// <summary>
        /// Set by CreateShell so that ApplicationExitHandler can dispose the window; it stays null
        /// if no shell was created, which is why the disposal call is null-conditional.
        /// </summary>
        private MainWindow? _mainWindow;
        public App()
        {
        }
        /// <summary>
        /// Stays null until Initialize assigns it, so any code that reads it earlier gets null
        /// despite the non-nullable type.
        /// </summary>
        public static IConfiguration Configuration { get; private set; } = null!;
        public static IConfiguration BuildConfiguration()
        {
            // AddJsonFile without an optional flag makes Build throw if the configuration file is
            // missing, so the application cannot start without it.
            return new ConfigurationBuilder()
                .AddJsonFile(ConstantHelper.ConfigurationFilename)
                .Build();
        }
        public override void Initialize()
        {
            Configuration = BuildConfiguration();
            // NLogger.UDP_PORT is overwritten only when the key exists, so a configuration without
            // it keeps NLogger's current value.
            if (Configuration[ConstantHelper.CONFIG_APP_UDP_PORT] != null)
            {
                NLogger.UDP_PORT = Configuration[ConstantHelper.CONFIG_APP_UDP_PORT]!;
            }
            AvaloniaXamlLoader.Load(this);


            // Sends exceptions left unhandled in ReactiveUI pipelines to the Windows handler
            // instead of ReactiveUI's default handler, which rethrows them.
            RxApp.DefaultExceptionHandler = new WindowsExceptionHandler();
            base.Initialize();
        }
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Each module receives the headless flag and registers only its essential types here;
            // MainWindowViewModel.OnWindowActivated later calls the matching RegisterTypes
            // methods.
            ProdigiCommonModule.RegisterEssentialTypes(containerRegistry, IsRunningInHeadlessMode);
            ProdigiCommonWindowsModule.RegisterEssentialTypes(containerRegistry, IsRunningInHeadlessMode);
            // Unlike the other modules, this one is passed the container locator's container
            // rather than the registry argument.
            LauncherDatabaseModule.RegisterEssentialTypes(ContainerLocator.Current, IsRunningInHeadlessMode);
            LauncherRegionManagerModule.RegisterEssentialTypes(containerRegistry, IsRunningInHeadlessMode);
            LauncherServiceModule.RegisterEssentialTypes(containerRegistry, IsRunningInHeadlessMode);
            TendukeModule.RegisterEssentialTypes(containerRegistry, IsRunningInHeadlessMode);
            GrpcServiceModule.RegisterEssentialTypes(containerRegistry, IsRunningInHeadlessMode);

            // The factory reads the static property at resolve time, so resolved instances see the
            // value Initialize assigned.
            containerRegistry.Register<IConfiguration>(() => Configuration);
            base.RegisterTypes(containerRegistry);
        }
        protected override AvaloniaObject CreateShell()
        {
            _mainWindow = Container.Resolve<MainWindow>();
            return _mainWindow;
        }
        protected override void ConfigureViewModelLocator()
        {
            base.ConfigureViewModelLocator();
            // Keys are full type names from Type.ToString, mapping each view to the view model
            // Prism should create for it.
            ViewModelLocationProvider.Register(typeof(MainWindow).ToString(), typeof(MainWindowViewModel));


            ViewModelLocationProvider.Register(typeof(MenuSettingsView).ToString(), typeof(MenuSettingsViewModel));

            ViewModelLocationProvider.Register(
                typeof(ButtonBannerView).ToString(),
                typeof(ButtonBannerViewModel));
        }
        public override void OnFrameworkInitializationCompleted()
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // Removes the DataAnnotations validator in headless mode. ToList takes a snapshot
                // first, so removing items does not change the collection while it is being
                // enumerated.
                if (IsRunningInHeadlessMode)
                {
                    foreach (IDataValidationPlugin plugin in BindingPlugins.DataValidators
                        .ToList()
                        .Where(plugin => plugin is DataAnnotationsValidationPlugin))
                    {
                        BindingPlugins.DataValidators.Remove(plugin);
                    }
                }
                else
                {
                    // Runs only with a real UI; the returned value is not used here.
                    ContainerLocator.Current.Resolve<IOperatingSystemControllers>().ProcessController.IsAlreadyRunning();
                }

                // The exit handler is attached only under the classic desktop lifetime, so no
                // teardown runs under other lifetimes.
                desktop.Exit += ApplicationExitHandler;
            }
            base.OnFrameworkInitializationCompleted();
        }
        protected override void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
            // AddIfMissing leaves any behavior already registered under this key unchanged.
            regionBehaviors.AddIfMissing("DisposeClosedViewBehaviors", typeof(DisposeClosedViewsBehavior));
            base.ConfigureDefaultRegionBehaviors(regionBehaviors);
        }
        /// <summary>
        /// Each service is resolved only if it is registered, so teardown does not fail when a
        /// module did not register it. NLog is shut down after the services and window, so their
        /// teardown can still write to the log.
        /// </summary>
        private void ApplicationExitHandler(object? sender, ControlledApplicationLifetimeExitEventArgs e)
        {
            if (Container.IsRegistered<IWorkspaceBackgroundOcrService>())
            {
                Container.Resolve<IWorkspaceBackgroundOcrService>().Dispose();
            }

            if (Container.IsRegistered<IWorkspaceBackgroundDocxService>())
            {
                Container.Resolve<IWorkspaceBackgroundDocxService>().Dispose();
            }
            if (Container.IsRegistered<IGrpcStarterService>())
            {
                Container.Resolve<IGrpcStarterService>().UnsubscribeToRPCEventBus();
            }
            if (Container.IsRegistered<IQuartzSchedulerService>())
            {
                Container.Resolve<IQuartzSchedulerService>().Shutdown(false);
            }
            _mainWindow?.Dispose();

            NLog.LogManager.Shutdown();
            // The second collection reclaims objects whose finalizers ran during
            // WaitForPendingFinalizers.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        }
        protected override void OnInitialized()
        {
            base.OnInitialized();
            Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.Normal;


            // Setting both limits to zero turns off libvips operation caching and caps cached open
            // files at none.
            NetVips.Cache.Max = 0;
            NetVips.Cache.MaxFiles = 0;
        }
    }
}
