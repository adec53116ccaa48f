// Stand-in for Prism (Prism.Regions), written from the program's calls: regions shown in
// ContentControls (one active view each), the region manager with its Avalonia attached
// properties, and region behaviors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.LogicalTree;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
        bool Contains(object value);
    }

    internal sealed class ViewsCollection : ObservableCollection<object>, IViewsCollection
    {
    }

    public interface IRegionBehavior
    {
        IRegion Region { get; set; }
        void Attach();
    }

    public abstract class RegionBehavior : IRegionBehavior
    {
        public IRegion Region { get; set; }
        public bool IsAttached { get; private set; }

        public void Attach()
        {
            if (Region == null)
            {
                throw new InvalidOperationException("The behavior has no region to attach to.");
            }
            IsAttached = true;
            OnAttach();
        }

        protected abstract void OnAttach();
    }

    public interface IRegionBehaviorCollection : IEnumerable<KeyValuePair<string, IRegionBehavior>>
    {
        void Add(string key, IRegionBehavior regionBehavior);
        bool ContainsKey(string key);
        IRegionBehavior this[string key] { get; }
    }

    internal sealed class RegionBehaviorCollection : IRegionBehaviorCollection
    {
        private readonly IRegion _region;
        private readonly List<KeyValuePair<string, IRegionBehavior>> _behaviors = new List<KeyValuePair<string, IRegionBehavior>>();

        public RegionBehaviorCollection(IRegion region) => _region = region;

        public IRegionBehavior this[string key] => _behaviors.First(b => b.Key == key).Value;
        public bool ContainsKey(string key) => _behaviors.Any(b => b.Key == key);

        /// <summary>Adds the behavior and attaches it to the region.</summary>
        public void Add(string key, IRegionBehavior regionBehavior)
        {
            if (ContainsKey(key))
            {
                throw new ArgumentException($"The region already has a behavior '{key}'.", nameof(key));
            }
            _behaviors.Add(new KeyValuePair<string, IRegionBehavior>(key, regionBehavior));
            regionBehavior.Region = _region;
            regionBehavior.Attach();
        }

        public IEnumerator<KeyValuePair<string, IRegionBehavior>> GetEnumerator() => _behaviors.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The behaviors every region gets when it joins a region manager, by key.</summary>
    public interface IRegionBehaviorFactory : IEnumerable<string>
    {
        void AddIfMissing(string behaviorKey, Type behaviorType);
        bool ContainsKey(string behaviorKey);
        IRegionBehavior CreateFromKey(string key);
    }

    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
        private readonly IContainerProvider _container;
        private readonly List<KeyValuePair<string, Type>> _types = new List<KeyValuePair<string, Type>>();

        public RegionBehaviorFactory(IContainerProvider container) => _container = container;

        public void AddIfMissing(string behaviorKey, Type behaviorType)
        {
            if (!typeof(IRegionBehavior).IsAssignableFrom(behaviorType))
            {
                throw new ArgumentException($"{behaviorType} is not an IRegionBehavior.", nameof(behaviorType));
            }
            if (!ContainsKey(behaviorKey))
            {
                _types.Add(new KeyValuePair<string, Type>(behaviorKey, behaviorType));
            }
        }

        public bool ContainsKey(string behaviorKey) => _types.Any(t => t.Key == behaviorKey);

        public IRegionBehavior CreateFromKey(string key) => (IRegionBehavior)_container.Resolve(_types.First(t => t.Key == key).Value);

        public IEnumerator<string> GetEnumerator() => _types.Select(t => t.Key).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegion
    {
        string Name { get; set; }
        IViewsCollection Views { get; }
        IViewsCollection ActiveViews { get; }
        IRegionManager RegionManager { get; set; }
        IRegionBehaviorCollection Behaviors { get; }
        IRegionNavigationService NavigationService { get; set; }
        IRegionManager Add(object view);
        IRegionManager Add(object view, string viewName);
        void Remove(object view);
        void Activate(object view);
        void Deactivate(object view);
        object GetView(string viewName);
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null);
        void RequestNavigate(string target, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null);
    }

    /// <summary>
    /// A region with at most one active view: activating a view deactivates the others; a
    /// deactivated view whose KeepAlive is false leaves the region; with no active view the first
    /// view added is activated. When bound to a ContentControl its Content is the active view.
    /// </summary>
    public class Region : IRegion
    {
        private readonly ViewsCollection _views = new ViewsCollection();
        private readonly ViewsCollection _activeViews = new ViewsCollection();
        private readonly Dictionary<string, object> _names = new Dictionary<string, object>();
        private IRegionNavigationService _navigationService;
        private ContentControl _host;

        public Region()
        {
            Behaviors = new RegionBehaviorCollection(this);
            _activeViews.CollectionChanged += (sender, e) => ShowActiveView();
        }

        public Region(string name) : this() => Name = name;

        public string Name { get; set; }
        public IViewsCollection Views => _views;
        public IViewsCollection ActiveViews => _activeViews;
        public IRegionManager RegionManager { get; set; }
        public IRegionBehaviorCollection Behaviors { get; }

        public IRegionNavigationService NavigationService
        {
            get => _navigationService ?? (NavigationService = new RegionNavigationService());
            set
            {
                _navigationService = value;
                if (value != null)
                {
                    value.Region = this;
                }
            }
        }

        /// <summary>The ContentControl showing the active view; a new host takes over from the old one.</summary>
        internal ContentControl Host
        {
            get => _host;
            set
            {
                if (_host != null && _host != value)
                {
                    _host.Content = null;
                }
                _host = value;
                ShowActiveView();
            }
        }

        private void ShowActiveView()
        {
            if (_host != null)
            {
                _host.Content = _activeViews.FirstOrDefault();
            }
        }

        public IRegionManager Add(object view) => Add(view, null);

        public IRegionManager Add(object view, string viewName)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }
            if (viewName != null)
            {
                if (_names.ContainsKey(viewName))
                {
                    throw new InvalidOperationException($"Region '{Name}' already has a view named '{viewName}'.");
                }
                _names[viewName] = view;
            }
            _views.Add(view);
            if (_activeViews.Count == 0)
            {
                Activate(view);
            }
            return RegionManager;
        }

        public void Remove(object view)
        {
            if (!_views.Contains(view))
            {
                return;
            }
            _activeViews.Remove(view);
            foreach (string name in _names.Where(n => ReferenceEquals(n.Value, view)).Select(n => n.Key).ToList())
            {
                _names.Remove(name);
            }
            _views.Remove(view);
            if (_activeViews.Count == 0 && _views.Count > 0)
            {
                Activate(_views[0]);
            }
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view))
            {
                throw new ArgumentException($"The view is not in region '{Name}'.", nameof(view));
            }
            if (_activeViews.Contains(view))
            {
                return;
            }
            _activeViews.Add(view);
            foreach (object other in _activeViews.Where(v => !ReferenceEquals(v, view)).ToList())
            {
                Deactivate(other);
            }
        }

        public void Deactivate(object view)
        {
            if (!_activeViews.Remove(view))
            {
                return;
            }
            bool keepAlive = true;
            RegionNavigationService.ForEach<IRegionMemberLifetime>(view, lifetime => keepAlive &= lifetime.KeepAlive);
            if (!keepAlive)
            {
                Remove(view);
            }
        }

        public object GetView(string viewName) => _names.TryGetValue(viewName, out object view) ? view : null;

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null)
            => NavigationService.RequestNavigate(target, navigationCallback, navigationParameters);

        public void RequestNavigate(string target, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null)
            => RequestNavigate(new Uri(target, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);
    }

    public interface IRegionCollection : IEnumerable<IRegion>, INotifyCollectionChanged
    {
        IRegion this[string regionName] { get; }
        void Add(IRegion region);
        bool Remove(string regionName);
        bool ContainsRegionWithName(string regionName);
    }

    internal sealed class RegionCollection : IRegionCollection
    {
        private readonly RegionManager _manager;
        private readonly List<IRegion> _regions = new List<IRegion>();

        public RegionCollection(RegionManager manager) => _manager = manager;

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IRegion this[string regionName] => _regions.FirstOrDefault(r => r.Name == regionName)
            ?? throw new KeyNotFoundException($"The region manager does not contain the region '{regionName}'.");

        public bool ContainsRegionWithName(string regionName) => _regions.Any(r => r.Name == regionName);

        /// <summary>Adds the region, gives it the factory's behaviors, then its registered views and waiting navigations.</summary>
        public void Add(IRegion region)
        {
            if (string.IsNullOrEmpty(region.Name) || ContainsRegionWithName(region.Name))
            {
                throw new ArgumentException($"A region needs a name not yet used ('{region.Name}').", nameof(region));
            }
            region.RegionManager = _manager;
            _manager.AttachBehaviors(region);
            _regions.Add(region);
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, region));
        }

        public bool Remove(string regionName)
        {
            IRegion region = _regions.FirstOrDefault(r => r.Name == regionName);
            if (region == null)
            {
                return false;
            }
            _regions.Remove(region);
            region.RegionManager = null;
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, region));
            return true;
        }

        public IEnumerator<IRegion> GetEnumerator() => _regions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
        void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null);
        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null);
        void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters);
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    /// <summary>
    /// Navigation to a region that does not exist yet waits until the region is added (for
    /// instance when a ContentControl with RegionName joins the UI).
    /// </summary>
    public class RegionManager : IRegionManager
    {
        public static readonly AttachedProperty<string> RegionNameProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, string>("RegionName", typeof(RegionManager));

        public static readonly AttachedProperty<IRegionManager> RegionManagerProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, IRegionManager>("RegionManager", typeof(RegionManager));

        private static readonly List<ContentControl> _pendingHosts = new List<ContentControl>();

        private readonly IRegionBehaviorFactory _behaviorFactory;
        private readonly Dictionary<string, List<Action<IRegion>>> _pending = new Dictionary<string, List<Action<IRegion>>>();
        private readonly Dictionary<string, List<Type>> _registeredViews = new Dictionary<string, List<Type>>();

        static RegionManager()
        {
            RegionNameProperty.Changed.AddClassHandler<ContentControl, string>((host, e) => OnRegionNameChanged(host));
        }

        public RegionManager()
        {
            Regions = new RegionCollection(this);
            Regions.CollectionChanged += OnRegionsChanged;
        }

        public RegionManager(IRegionBehaviorFactory behaviorFactory) : this() => _behaviorFactory = behaviorFactory;

        public IRegionCollection Regions { get; }

        public static string GetRegionName(AvaloniaObject target) => target.GetValue(RegionNameProperty);
        public static void SetRegionName(AvaloniaObject target, string value) => target.SetValue(RegionNameProperty, value);
        public static IRegionManager GetRegionManager(AvaloniaObject target) => target.GetValue(RegionManagerProperty);
        public static void SetRegionManager(AvaloniaObject target, IRegionManager value) => target.SetValue(RegionManagerProperty, value);

        /// <summary>Creates the regions of every ContentControl whose RegionName is set but whose region is not made yet.</summary>
        public static void UpdateRegions()
        {
            foreach (ContentControl host in _pendingHosts.ToList())
            {
                TryCreateRegion(host);
            }
        }

        private static void OnRegionNameChanged(ContentControl host)
        {
            if (((ILogical)host).IsAttachedToLogicalTree && TryCreateRegion(host))
            {
                return;
            }
            if (!_pendingHosts.Contains(host))
            {
                _pendingHosts.Add(host);
                host.AttachedToLogicalTree += OnHostAttached;
            }
        }

        private static void OnHostAttached(object sender, LogicalTreeAttachmentEventArgs e) => TryCreateRegion((ContentControl)sender);

        private static bool TryCreateRegion(ContentControl host)
        {
            string name = GetRegionName(host);
            IRegionManager manager = FindRegionManager(host);
            if (string.IsNullOrEmpty(name) || manager == null)
            {
                return false;
            }
            _pendingHosts.Remove(host);
            host.AttachedToLogicalTree -= OnHostAttached;
            if (!manager.Regions.ContainsRegionWithName(name))
            {
                manager.Regions.Add(new Region(name) { Host = host });
            }
            else if (manager.Regions[name] is Region existing)
            {
                existing.Host = host;
            }
            return true;
        }

        /// <summary>The manager set on the host or an ancestor, else the container's.</summary>
        private static IRegionManager FindRegionManager(ContentControl host)
        {
            foreach (ILogical logical in host.GetSelfAndLogicalAncestors())
            {
                if (logical is AvaloniaObject o && GetRegionManager(o) is IRegionManager manager)
                {
                    return manager;
                }
            }
            IContainerExtension container = ContainerLocator.Current;
            return container != null && container.IsRegistered<IRegionManager>() ? container.Resolve<IRegionManager>() : null;
        }

        public void RequestNavigate(string regionName, Uri source, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null)
            => WhenRegionExists(regionName, region => region.RequestNavigate(source, navigationCallback, navigationParameters));

        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback = null, NavigationParameters navigationParameters = null)
            => RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute), navigationCallback, navigationParameters);

        public void RequestNavigate(string regionName, Uri source, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, source, null, navigationParameters);

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
            => RequestNavigate(regionName, source, null, navigationParameters);

        /// <summary>The view (built with the container, view model autowired) is added to the region now or when it appears.</summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            if (!_registeredViews.TryGetValue(regionName, out List<Type> types))
            {
                _registeredViews[regionName] = types = new List<Type>();
            }
            types.Add(viewType);
            if (Regions.ContainsRegionWithName(regionName))
            {
                AddView(Regions[regionName], viewType);
            }
            return this;
        }

        private static void AddView(IRegion region, Type viewType)
        {
            IContainerExtension container = ContainerLocator.Current;
            object view = container != null ? container.Resolve(viewType) : Activator.CreateInstance(viewType);
            ViewModelLocationProvider.AutoWireIfNeeded(view);
            region.Add(view);
        }

        private void WhenRegionExists(string regionName, Action<IRegion> action)
        {
            if (Regions.ContainsRegionWithName(regionName))
            {
                action(Regions[regionName]);
                return;
            }
            if (!_pending.TryGetValue(regionName, out List<Action<IRegion>> actions))
            {
                _pending[regionName] = actions = new List<Action<IRegion>>();
            }
            actions.Add(action);
        }

        internal void AttachBehaviors(IRegion region)
        {
            foreach (string key in _behaviorFactory ?? Enumerable.Empty<string>())
            {
                if (!region.Behaviors.ContainsKey(key))
                {
                    region.Behaviors.Add(key, _behaviorFactory.CreateFromKey(key));
                }
            }
        }

        private void OnRegionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (IRegion region in e.NewItems?.Cast<IRegion>() ?? Enumerable.Empty<IRegion>())
            {
                if (_registeredViews.TryGetValue(region.Name, out List<Type> types))
                {
                    types.ForEach(type => AddView(region, type));
                }
                if (_pending.TryGetValue(region.Name, out List<Action<IRegion>> actions))
                {
                    _pending.Remove(region.Name);
                    actions.ForEach(action => action(region));
                }
            }
        }
    }
}
