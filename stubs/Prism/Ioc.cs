// Stand-in for Prism (Prism.Ioc), written from the program's calls: a small container with
// constructor injection, singletons, factories and named registrations (navigation targets).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prism.Mvvm;

namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
        IContainerRegistry Register(Type from, Type to);
        IContainerRegistry Register(Type from, Type to, string name);
        IContainerRegistry Register(Type type, Func<object> factory);
        IContainerRegistry RegisterSingleton(Type from, Type to);
        IContainerRegistry RegisterSingleton(Type type, Func<object> factory);
        IContainerRegistry RegisterInstance(Type type, object instance);
        bool IsRegistered(Type type);
        bool IsRegistered<T>();
    }

    public interface IContainerProvider
    {
        object Resolve(Type type);
        object Resolve(Type type, string name);
        bool IsRegistered(Type type);
        bool IsRegistered<T>();
    }

    /// <summary>The global container: registry and provider at once.</summary>
    public interface IContainerExtension : IContainerRegistry, IContainerProvider
    {
        new bool IsRegistered(Type type);
        new bool IsRegistered<T>();
    }

    public static class IContainerProviderExtensions
    {
        public static T Resolve<T>(this IContainerProvider provider) => (T)provider.Resolve(typeof(T));
        public static T Resolve<T>(this IContainerProvider provider, string name) => (T)provider.Resolve(typeof(T), name);
    }

    public static class IContainerRegistryExtensions
    {
        public static IContainerRegistry Register<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.Register(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry Register<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T));
        public static IContainerRegistry Register<T>(this IContainerRegistry r, Func<T> factory) => r.Register(typeof(T), () => factory());
        public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.RegisterSingleton(typeof(TFrom), typeof(TTo));
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.RegisterSingleton(typeof(T), typeof(T));
        public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r, Func<T> factory) => r.RegisterSingleton(typeof(T), () => factory());
        public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance) => r.RegisterInstance(typeof(T), instance);

        /// <summary>Makes the view a navigation target under <paramref name="name"/> (default: its type name).</summary>
        public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry r, string name = null)
            => r.Register(typeof(object), typeof(TView), name ?? typeof(TView).Name);

        public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry r, string name = null)
        {
            ViewModelLocationProvider.Register<TView, TViewModel>();
            return r.RegisterForNavigation<TView>(name);
        }
    }

    public static class ContainerLocator
    {
        public static IContainerExtension Current { get; private set; }
        public static IContainerProvider Container => Current;
        public static void SetContainerExtension(IContainerExtension container) => Current = container;
    }

    public class ContainerResolutionException : Exception
    {
        public ContainerResolutionException(Type type, string name, string message, Exception inner = null)
            : base($"Cannot resolve {type}{(name == null ? "" : " named '" + name + "'")}: {message}", inner) { }
    }

    /// <summary>
    /// A later registration of the same type (and name) replaces the earlier one; unregistered
    /// concrete classes are built on each resolve with the public constructor that has the most
    /// parameters that can all be resolved (or have defaults).
    /// </summary>
    public class ContainerExtension : IContainerExtension
    {
        private sealed class Registration
        {
            public Type Implementation;
            public Func<object> Factory;
            public bool Singleton, HasValue;
            public object Value;
        }

        private readonly Dictionary<(Type, string), Registration> _registrations = new Dictionary<(Type, string), Registration>();
        [ThreadStatic] private static HashSet<Type> _building;

        public ContainerExtension()
        {
            RegisterInstance(typeof(IContainerExtension), this);
            RegisterInstance(typeof(IContainerProvider), this);
            RegisterInstance(typeof(IContainerRegistry), this);
        }

        private IContainerRegistry Add(Type type, string name, Registration registration)
        {
            lock (_registrations) _registrations[(type, name)] = registration;
            return this;
        }

        public IContainerRegistry Register(Type from, Type to) => Add(from, null, new Registration { Implementation = to });
        public IContainerRegistry Register(Type from, Type to, string name) => Add(from, name, new Registration { Implementation = to });
        public IContainerRegistry Register(Type type, Func<object> factory) => Add(type, null, new Registration { Factory = factory });
        public IContainerRegistry RegisterSingleton(Type from, Type to) => Add(from, null, new Registration { Implementation = to, Singleton = true });
        public IContainerRegistry RegisterSingleton(Type type, Func<object> factory) => Add(type, null, new Registration { Factory = factory, Singleton = true });
        public IContainerRegistry RegisterInstance(Type type, object instance) => Add(type, null, new Registration { Singleton = true, HasValue = true, Value = instance });

        public bool IsRegistered(Type type) => Find(type, null) != null;
        public bool IsRegistered<T>() => IsRegistered(typeof(T));

        /// <summary>The type registered under a name (navigation targets), or null.</summary>
        internal Type GetRegistrationType(Type type, string name) => Find(type, name)?.Implementation;

        private Registration Find(Type type, string name)
        {
            lock (_registrations) return _registrations.TryGetValue((type, name), out Registration r) ? r : null;
        }

        public object Resolve(Type type) => Resolve(type, null);

        public object Resolve(Type type, string name)
        {
            Registration r = Find(type, name);
            if (r == null)
            {
                if (name != null || !IsConstructible(type))
                    throw new ContainerResolutionException(type, name, "it is not registered and cannot be built.");
                return Construct(type);
            }
            if (!r.Singleton) return Create(type, name, r);
            lock (r)
            {
                if (!r.HasValue)
                {
                    r.Value = Create(type, name, r);
                    r.HasValue = true;
                }
                return r.Value;
            }
        }

        private object Create(Type type, string name, Registration r)
        {
            if (r.Factory == null) return Construct(r.Implementation);
            try
            {
                return r.Factory();
            }
            catch (Exception e) when (!(e is ContainerResolutionException))
            {
                throw new ContainerResolutionException(type, name, "its factory failed: " + e.Message, e);
            }
        }

        private static bool IsConstructible(Type t) =>
            t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(string)
            && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructors().Length > 0;

        private bool CanResolve(Type t) => Find(t, null) != null || IsConstructible(t);

        private object Construct(Type type)
        {
            ConstructorInfo ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                ?? throw new ContainerResolutionException(type, null, "no public constructor has parameters that can all be resolved.");
            HashSet<Type> building = _building ?? (_building = new HashSet<Type>());
            if (!building.Add(type)) throw new ContainerResolutionException(type, null, "its constructor depends on itself.");
            try
            {
                return ctor.Invoke(ctor.GetParameters()
                    .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray());
            }
            catch (TargetInvocationException e)
            {
                throw new ContainerResolutionException(type, null, "its constructor failed: " + e.InnerException?.Message, e.InnerException);
            }
            finally
            {
                building.Remove(type);
            }
        }
    }
}
