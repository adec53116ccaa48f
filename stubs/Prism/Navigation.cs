// Stand-in for Prism (Prism.Regions navigation), written from the program's calls: navigation
// parameters, context and result, and the per-region navigation service.
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Prism.Ioc;
using Prism.Mvvm;

namespace Prism.Regions
{
    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>KeepAlive false: the view (or its view model) leaves the region once deactivated.</summary>
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public class NavigationParameters : Dictionary<string, object>
    {
        public NavigationParameters()
        {
        }

        /// <summary>Reads "a=1&amp;b=2" (a leading '?' is allowed).</summary>
        public NavigationParameters(string query)
        {
            foreach (string pair in (query ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                string key = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
                this[key] = i < 0 ? "" : Uri.UnescapeDataString(pair.Substring(i + 1));
            }
        }

        /// <summary>Null for a missing key.</summary>
        public new object this[string key]
        {
            get => base.TryGetValue(key, out object value) ? value : null;
            set => base[key] = value;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            if (base.TryGetValue(key, out object raw))
            {
                value = Convert<T>(raw);
                return true;
            }
            value = default;
            return false;
        }

        public T GetValue<T>(string key) => TryGetValue(key, out T value) ? value : default;

        private static T Convert<T>(object raw)
        {
            if (raw == null || raw is T)
            {
                return (T)raw;
            }
            Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            return type.IsEnum
                ? (T)Enum.Parse(type, raw.ToString())
                : (T)System.Convert.ChangeType(raw, type, System.Globalization.CultureInfo.InvariantCulture);
        }
    }

    public class NavigationContext
    {
        public NavigationContext(IRegionNavigationService navigationService, Uri uri, NavigationParameters parameters = null)
        {
            NavigationService = navigationService;
            Uri = uri;
            Parameters = parameters ?? new NavigationParameters();
        }

        public IRegionNavigationService NavigationService { get; }
        public Uri Uri { get; }
        public NavigationParameters Parameters { get; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result)
        {
            Context = context;
            Result = result;
        }

        public NavigationResult(NavigationContext context, Exception error) : this(context, false) => Error = error;

        public NavigationContext Context { get; }
        public bool? Result { get; }
        public Exception Error { get; }
    }

    public interface IRegionNavigationService
    {
        IRegion Region { get; set; }
        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters);
    }

    /// <summary>
    /// Navigates one region: reuses a view of the target's type that accepts the navigation,
    /// else builds the registered view with the container and autowires its view model; tells the
    /// old active view OnNavigatedFrom, activates the new one, tells it OnNavigatedTo.
    /// </summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        public IRegion Region { get; set; }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback, NavigationParameters navigationParameters)
        {
            NavigationContext context = null;
            NavigationResult result;
            try
            {
                if (target == null)
                {
                    throw new ArgumentNullException(nameof(target));
                }
                string text = target.IsAbsoluteUri ? target.AbsolutePath.Trim('/') + target.Query : target.OriginalString;
                int q = text.IndexOf('?');
                var parameters = new NavigationParameters(q < 0 ? null : text.Substring(q + 1));
                foreach (KeyValuePair<string, object> pair in navigationParameters ?? new NavigationParameters())
                {
                    parameters[pair.Key] = pair.Value;
                }
                context = new NavigationContext(this, target, parameters);

                object view = FindOrCreateView(q < 0 ? text : text.Substring(0, q), context);
                foreach (object active in Region.ActiveViews.ToList())
                {
                    ForEach<INavigationAware>(active, aware => aware.OnNavigatedFrom(context));
                }
                if (!Region.Views.Contains(view))
                {
                    Region.Add(view);
                }
                Region.Activate(view);
                ForEach<INavigationAware>(view, aware => aware.OnNavigatedTo(context));
                result = new NavigationResult(context, true);
            }
            catch (Exception e)
            {
                result = new NavigationResult(context, e);
            }
            navigationCallback?.Invoke(result);
        }

        private object FindOrCreateView(string name, NavigationContext context)
        {
            IContainerProvider container = ContainerLocator.Current;
            Type registered = (container as ContainerExtension)?.GetRegistrationType(typeof(object), name);
            foreach (object candidate in Region.Views.ToList())
            {
                Type type = candidate.GetType();
                if (type != registered && type.Name != name && type.FullName != name)
                {
                    continue;
                }
                bool accepted = true;
                ForEach<INavigationAware>(candidate, aware => accepted &= aware.IsNavigationTarget(context));
                if (accepted)
                {
                    return candidate;
                }
            }
            if (registered == null)
            {
                throw new InvalidOperationException($"No view is registered for navigation as '{name}'.");
            }
            object view = container.Resolve(typeof(object), name);
            ViewModelLocationProvider.AutoWireIfNeeded(view);
            return view;
        }

        /// <summary>Runs the action on the view and on its own (not inherited) DataContext when they are a T.</summary>
        internal static void ForEach<T>(object view, Action<T> action)
        {
            if (view is T onView)
            {
                action(onView);
            }
            if (view is StyledElement element && element.IsSet(StyledElement.DataContextProperty)
                && element.DataContext is T onViewModel && !ReferenceEquals(element.DataContext, view))
            {
                action(onViewModel);
            }
        }
    }
}
