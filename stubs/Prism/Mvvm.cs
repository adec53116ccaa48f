// Stand-in for Prism (Prism.Mvvm), written from the program's calls: the view-model locator
// (view models registered by view type, built by the container).
using System;
using System.Collections.Generic;
using Avalonia;

namespace Prism.Mvvm;

public static class ViewModelLocationProvider
{
    private static readonly Dictionary<string, Type> _registrations = new();

    /// <summary>Builds the view models; PrismApplication points it at the container.</summary>
    internal static Func<Type, object> Factory = Activator.CreateInstance;

    /// <summary>Maps a view (by the text its type's ToString gives) to a view model type.</summary>
    public static void Register(string viewTypeName, Type viewModelType)
    {
        lock (_registrations) _registrations[viewTypeName] = viewModelType;
    }

    /// <summary>Gives a control whose DataContext is still null the view model registered for its type.</summary>
    internal static void AutoWireIfNeeded(object view)
    {
        Type viewModelType;
        lock (_registrations)
        {
            if (!_registrations.TryGetValue(view.GetType().ToString(), out viewModelType)) return;
        }
        if (view is StyledElement element && element.DataContext == null) element.DataContext = Factory(viewModelType);
    }
}
