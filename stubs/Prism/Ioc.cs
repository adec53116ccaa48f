// Stand-in for Prism (Prism.Ioc), written from the program's calls: a small container with
// constructor injection, singletons, factories and named registrations (navigation targets).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Prism.Mvvm;

namespace Prism.Ioc;

public interface IContainerRegistry
{
    IContainerRegistry Register(Type from, Type to, bool singleton, string name = null);
    IContainerRegistry Register(Type type, Func<object> factory, bool singleton);
}

/// <summary>The global container: registry and provider at once.</summary>
public interface IContainerExtension : IContainerRegistry
{
    object Resolve(Type type, string name = null);
    bool IsRegistered<T>();
}

public static class IContainerProviderExtensions
{
    public static T Resolve<T>(this IContainerExtension container) => (T)container.Resolve(typeof(T));
}

public static class IContainerRegistryExtensions
{
    public static IContainerRegistry Register<T>(this IContainerRegistry r, Func<T> factory) => r.Register(typeof(T), () => factory(), false);
    public static IContainerRegistry RegisterSingleton<TFrom, TTo>(this IContainerRegistry r) where TTo : TFrom => r.Register(typeof(TFrom), typeof(TTo), true);
    public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r) => r.Register(typeof(T), typeof(T), true);
    public static IContainerRegistry RegisterSingleton<T>(this IContainerRegistry r, Func<T> factory) => r.Register(typeof(T), () => factory(), true);
    public static IContainerRegistry RegisterInstance<T>(this IContainerRegistry r, T instance) => r.Register(typeof(T), () => instance, true);

    /// <summary>Makes the view a navigation target under the name.</summary>
    public static IContainerRegistry RegisterForNavigation<TView>(this IContainerRegistry r, string name)
        => r.Register(typeof(object), typeof(TView), false, name);

    /// <summary>
    /// A null name is passed through unchanged and registers an unnamed object-to-view mapping;
    /// Prism instead uses the view type's Name when no name is given.
    /// </summary>
    public static IContainerRegistry RegisterForNavigation<TView, TViewModel>(this IContainerRegistry r, string name)
    {
        ViewModelLocationProvider.Register(typeof(TView).ToString(), typeof(TViewModel));
        return r.RegisterForNavigation<TView>(name);
    }
}

public static class ContainerLocator
{
    public static IContainerExtension Current { get; private set; }
    public static void SetContainerExtension(IContainerExtension container) => Current = container;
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
        public bool Singleton, Created;
        public object Instance;
    }

    private readonly Dictionary<(Type, string), Registration> _registrations = new();
    [ThreadStatic] private static HashSet<Type> _building;

    public ContainerExtension() => Register(typeof(IContainerExtension), () => this, true);

    public IContainerRegistry Register(Type from, Type to, bool singleton, string name = null)
        => Add(from, name, new Registration { Implementation = to, Singleton = singleton });

    public IContainerRegistry Register(Type type, Func<object> factory, bool singleton)
        => Add(type, null, new Registration { Factory = factory, Singleton = singleton });

    private IContainerRegistry Add(Type type, string name, Registration registration)
    {
        lock (_registrations) _registrations[(type, name)] = registration;
        return this;
    }

    private Registration Find(Type type, string name = null)
    {
        lock (_registrations) return _registrations.TryGetValue((type, name), out Registration r) ? r : null;
    }

    public bool IsRegistered<T>() => Find(typeof(T)) != null;

    /// <summary>The view type registered for navigation under the name, or null.</summary>
    internal Type GetNavigationTarget(string name) => Find(typeof(object), name)?.Implementation;

    public object Resolve(Type type, string name = null)
    {
        Registration r = Find(type, name);
        if (r == null)
        {
            if (name != null || !IsConstructible(type)) throw Fail(type, "it is not registered and cannot be built.");
            return Construct(type);
        }
        if (!r.Singleton) return Create(r);
        lock (r)
        {
            if (!r.Created)
            {
                r.Instance = Create(r);
                r.Created = true;
            }
            return r.Instance;
        }
    }

    private object Create(Registration r) => r.Factory != null ? r.Factory() : Construct(r.Implementation);

    /// <summary>
    /// Failed resolutions throw InvalidOperationException here, whereas Prism's containers throw
    /// ContainerResolutionException.
    /// </summary>
    private static Exception Fail(Type type, string why, Exception inner = null) => new InvalidOperationException($"Cannot resolve {type}: {why}", inner);

    private static bool IsConstructible(Type t) =>
        t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && t != typeof(string)
        && !typeof(Delegate).IsAssignableFrom(t) && t.GetConstructors().Length > 0;

    private bool CanResolve(Type t) => Find(t) != null || IsConstructible(t);

    private object Construct(Type type)
    {
        ConstructorInfo ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length)
            .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
            ?? throw Fail(type, "no public constructor has parameters that can all be resolved.");
        HashSet<Type> building = _building ?? (_building = new HashSet<Type>());
        if (!building.Add(type)) throw Fail(type, "its constructor depends on itself.");
        try
        {
            return ctor.Invoke(ctor.GetParameters()
                .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue).ToArray());
        }
        catch (TargetInvocationException e)
        {
            throw Fail(type, "its constructor failed: " + e.InnerException?.Message, e.InnerException);
        }
        finally
        {
            building.Remove(type);
        }
    }
}
