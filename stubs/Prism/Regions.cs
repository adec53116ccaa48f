// Stand-in for Prism (Prism.Regions), written from the program's calls: regions shown in
// ContentControls (one active view each), navigation between registered views, the region
// manager with its RegionName attached property, and region behaviors.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Prism.Ioc;
using Prism.Mvvm;

[assembly: Avalonia.Metadata.XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions;

public interface INavigationAware
{
    void OnNavigatedTo(NavigationContext navigationContext);
    bool IsNavigationTarget(NavigationContext navigationContext);
    void OnNavigatedFrom(NavigationContext navigationContext);
}

/// <summary>KeepAlive false: the view (or its view model) leaves the region once another view is activated.</summary>
public interface IRegionMemberLifetime
{
    bool KeepAlive { get; }
}

public class NavigationContext
{
    public NavigationContext(IRegion region, Uri uri)
    {
        Region = region;
        Uri = uri;
    }

    public IRegion Region { get; }
    public Uri Uri { get; }
}

public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged { }

internal sealed class ViewsCollection : ObservableCollection<object>, IViewsCollection { }

public abstract class RegionBehavior
{
    public IRegion Region { get; internal set; }

    protected abstract void OnAttach();

    internal void Attach(IRegion region)
    {
        Region = region;
        OnAttach();
    }
}

/// <summary>The behaviors every new region gets, by key.</summary>
public interface IRegionBehaviorFactory
{
    void AddIfMissing(string behaviorKey, Type behaviorType);
    /// <summary>A new behavior of each key, in the order added.</summary>
    IEnumerable<RegionBehavior> CreateAll();
}

public class RegionBehaviorFactory(IContainerExtension container) : IRegionBehaviorFactory
{
    private readonly List<(string Key, Type Type)> _types = new();

    public void AddIfMissing(string behaviorKey, Type behaviorType)
    {
        if (!_types.Any(t => t.Key == behaviorKey)) _types.Add((behaviorKey, behaviorType));
    }

    public IEnumerable<RegionBehavior> CreateAll() => _types.Select(t => (RegionBehavior)container.Resolve(t.Type)).ToList();
}

public interface IRegion
{
    IViewsCollection Views { get; }
    void Remove(object view);
}

/// <summary>
/// One active view, shown as the Content of the region's ContentControl. Activating a view
/// deactivates the previous one, which leaves the region when its KeepAlive is false; removing
/// the active view activates the first view left.
/// </summary>
public class Region : IRegion
{
    private readonly ViewsCollection _views = new();
    private object _active;
    private ContentControl _host;

    public IViewsCollection Views => _views;

    /// <summary>The ContentControl showing the active view; a new host takes over from the old one.</summary>
    internal ContentControl Host
    {
        set
        {
            if (_host != null && _host != value) _host.Content = null;
            _host = value;
            Show(_active);
        }
    }

    private void Show(object view)
    {
        _active = view;
        if (_host != null) _host.Content = view;
    }

    public void Remove(object view)
    {
        if (ReferenceEquals(_active, view)) Show(null);
        if (_views.Remove(view) && _active == null) Show(_views.FirstOrDefault());
    }

    /// <summary>
    /// Reuses a view of the target's type that accepts the navigation, else builds the registered
    /// view with the container and autowires its view model; tells the old active view
    /// OnNavigatedFrom, activates the new one, tells it OnNavigatedTo. A failed navigation is
    /// dropped (Prism reports it only to a callback, which no caller passes).
    /// </summary>
    internal void RequestNavigate(string target)
    {
        var context = new NavigationContext(this, new Uri(target, UriKind.RelativeOrAbsolute));
        try
        {
            object view = FindOrCreateView(target, context);
            object old = _active;
            if (old != null) ForEach<INavigationAware>(old, aware => aware.OnNavigatedFrom(context));
            if (!_views.Contains(view)) _views.Add(view);
            Show(view);
            bool keepAlive = true;
            if (old != null && !ReferenceEquals(old, view)) ForEach<IRegionMemberLifetime>(old, lifetime => keepAlive &= lifetime.KeepAlive);
            if (!keepAlive) Remove(old);
            ForEach<INavigationAware>(view, aware => aware.OnNavigatedTo(context));
        }
        catch (Exception)
        {
        }
    }

    private object FindOrCreateView(string name, NavigationContext context)
    {
        IContainerExtension container = ContainerLocator.Current;
        Type registered = (container as ContainerExtension)?.GetNavigationTarget(name);
        foreach (object candidate in _views.ToList())
        {
            Type type = candidate.GetType();
            if (type != registered && type.Name != name && type.FullName != name) continue;
            bool accepted = true;
            ForEach<INavigationAware>(candidate, aware => accepted &= aware.IsNavigationTarget(context));
            if (accepted) return candidate;
        }
        if (registered == null) throw new InvalidOperationException($"No view is registered for navigation as '{name}'.");
        object view = container.Resolve(typeof(object), name);
        ViewModelLocationProvider.AutoWireIfNeeded(view);
        return view;
    }

    /// <summary>Runs the action on the view and on its own (not inherited) DataContext when they are a T.</summary>
    private static void ForEach<T>(object view, Action<T> action)
    {
        if (view is T onView) action(onView);
        if (view is StyledElement element && element.IsSet(StyledElement.DataContextProperty)
            && element.DataContext is T onViewModel && !ReferenceEquals(element.DataContext, view)) action(onViewModel);
    }
}

public interface IRegionManager
{
    IReadOnlyDictionary<string, IRegion> Regions { get; }
    void RequestNavigate(string regionName, string source);
}

/// <summary>
/// A ContentControl whose RegionName is set becomes a region of the container's region manager.
/// Navigation to a region that does not exist yet waits until the region is made.
/// </summary>
public class RegionManager(IRegionBehaviorFactory behaviorFactory) : IRegionManager
{
    public static readonly AttachedProperty<string> RegionNameProperty =
        AvaloniaProperty.RegisterAttached<AvaloniaObject, string>("RegionName", typeof(RegionManager));

    private readonly Dictionary<string, IRegion> _regions = new();
    private readonly List<(string Region, string Target)> _pending = new();

    static RegionManager() => RegionNameProperty.Changed.AddClassHandler<ContentControl, string>((host, e) =>
    {
        IContainerExtension container = ContainerLocator.Current;
        string name = GetRegionName(host);
        if (!string.IsNullOrEmpty(name) && container != null && container.IsRegistered<IRegionManager>())
            ((RegionManager)container.Resolve<IRegionManager>()).SetHost(name, host);
    });

    public static string GetRegionName(AvaloniaObject target) => target.GetValue(RegionNameProperty);
    public static void SetRegionName(AvaloniaObject target, string value) => target.SetValue(RegionNameProperty, value);

    public IReadOnlyDictionary<string, IRegion> Regions => _regions;

    /// <summary>Makes the region on its first host (with the factory's behaviors, then the waiting navigations); a later host takes it over.</summary>
    private void SetHost(string name, ContentControl host)
    {
        if (_regions.TryGetValue(name, out IRegion existing))
        {
            ((Region)existing).Host = host;
            return;
        }
        var region = new Region { Host = host };
        foreach (RegionBehavior behavior in behaviorFactory.CreateAll()) behavior.Attach(region);
        _regions[name] = region;
        List<string> waiting = _pending.Where(p => p.Region == name).Select(p => p.Target).ToList();
        _pending.RemoveAll(p => p.Region == name);
        waiting.ForEach(region.RequestNavigate);
    }

    public void RequestNavigate(string regionName, string source)
    {
        if (_regions.TryGetValue(regionName, out IRegion region)) ((Region)region).RequestNavigate(source);
        else _pending.Add((regionName, source));
    }
}
