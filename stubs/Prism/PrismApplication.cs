// Stand-in for Prism (Prism.DryIoc PrismApplication for Avalonia), written from the program's
// calls: builds the container, lets the application register its types, then creates the shell.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism.DryIoc
{
    public abstract class PrismApplication : Application
    {
        private IContainerExtension _containerExtension;

        public IContainerExtension Container => _containerExtension;

        /// <summary>The shell created in OnFrameworkInitializationCompleted.</summary>
        public AvaloniaObject Shell { get; private set; }

        /// <summary>
        /// Creates the container and sets ContainerLocator, registers Prism's own services, then
        /// calls RegisterTypes, ConfigureViewModelLocator and ConfigureDefaultRegionBehaviors.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            _containerExtension = CreateContainerExtension();
            ContainerLocator.SetContainerExtension(_containerExtension);
            RegisterRequiredTypes(_containerExtension);
            RegisterTypes(_containerExtension);
            ConfigureViewModelLocator();
            ConfigureDefaultRegionBehaviors(_containerExtension.Resolve<IRegionBehaviorFactory>());
        }

        protected virtual IContainerExtension CreateContainerExtension() => new ContainerExtension();

        protected virtual void RegisterRequiredTypes(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IEventAggregator, EventAggregator>();
            containerRegistry.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
            containerRegistry.RegisterSingleton<IRegionManager, RegionManager>();
        }

        protected virtual void RegisterTypes(IContainerRegistry containerRegistry)
        {
        }

        /// <summary>View models are built by the container.</summary>
        protected virtual void ConfigureViewModelLocator()
            => ViewModelLocationProvider.SetDefaultViewModelFactory((view, type) => _containerExtension.Resolve(type));

        protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors)
        {
        }

        protected abstract AvaloniaObject CreateShell();

        /// <summary>
        /// Creates the shell, autowires its view model when its DataContext is null, gives it the
        /// region manager, makes it the main window (or main view), then calls OnInitialized.
        /// </summary>
        public override void OnFrameworkInitializationCompleted()
        {
            AvaloniaObject shell = CreateShell();
            if (shell != null)
            {
                Shell = shell;
                ViewModelLocationProvider.AutoWireIfNeeded(shell);
                RegionManager.SetRegionManager(shell, _containerExtension.Resolve<IRegionManager>());
                RegionManager.UpdateRegions();
                if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && shell is Window window)
                {
                    desktop.MainWindow = window;
                }
                else if (ApplicationLifetime is ISingleViewApplicationLifetime singleView && shell is Control control)
                {
                    singleView.MainView = control;
                }
            }
            OnInitialized();
            base.OnFrameworkInitializationCompleted();
        }

        /// <summary>Shows the shell when it is a window not yet shown.</summary>
        protected virtual void OnInitialized()
        {
            if (Shell is Window window && !window.IsVisible)
            {
                window.Show();
            }
        }
    }
}
