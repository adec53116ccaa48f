// Stand-in for Prism (Prism.DryIoc PrismApplication for Avalonia), written from the program's
// calls: builds the container, lets the application register its types, then creates the shell.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Prism.Events;
using Prism.Ioc;
using Prism.Mvvm;
using Prism.Regions;

namespace Prism.DryIoc;

public abstract class PrismApplication : Application
{
    public IContainerExtension Container { get; private set; }

    /// <summary>The shell created in OnFrameworkInitializationCompleted.</summary>
    public AvaloniaObject Shell { get; private set; }

    /// <summary>
    /// Creates the container and sets ContainerLocator, registers Prism's own services, then
    /// calls RegisterTypes, ConfigureViewModelLocator and ConfigureDefaultRegionBehaviors.
    /// </summary>
    public override void Initialize()
    {
        base.Initialize();
        Container = new ContainerExtension();
        ContainerLocator.SetContainerExtension(Container);
        Container.RegisterSingleton<IEventAggregator, EventAggregator>();
        Container.RegisterSingleton<IRegionBehaviorFactory, RegionBehaviorFactory>();
        Container.RegisterSingleton<IRegionManager, RegionManager>();
        RegisterTypes(Container);
        ConfigureViewModelLocator();
        ConfigureDefaultRegionBehaviors(Container.Resolve<IRegionBehaviorFactory>());
    }

    protected virtual void RegisterTypes(IContainerRegistry containerRegistry) { }

    /// <summary>View models are built by the container.</summary>
    protected virtual void ConfigureViewModelLocator() => ViewModelLocationProvider.Factory = type => Container.Resolve(type);

    protected virtual void ConfigureDefaultRegionBehaviors(IRegionBehaviorFactory regionBehaviors) { }

    protected abstract AvaloniaObject CreateShell();

    /// <summary>Creates the shell, autowires its view model, makes it the main window, then calls OnInitialized.</summary>
    public override void OnFrameworkInitializationCompleted()
    {
        Shell = CreateShell();
        if (Shell != null)
        {
            ViewModelLocationProvider.AutoWireIfNeeded(Shell);
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop && Shell is Window window) desktop.MainWindow = window;
        }
        OnInitialized();
        base.OnFrameworkInitializationCompleted();
    }

    /// <summary>Shows the shell when it is a window not yet shown.</summary>
    protected virtual void OnInitialized()
    {
        if (Shell is Window window && !window.IsVisible) window.Show();
    }
}
