// Stand-in for Prism (Prism.Mvvm), written from the program's calls: BindableBase and the
// view-model locator (explicit registrations, then the Views -> ViewModels naming convention).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Avalonia;

[assembly: Avalonia.Metadata.XmlnsDefinition("http://prismlibrary.com/", "Prism.Mvvm")]
[assembly: Avalonia.Metadata.XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
            => SetProperty(ref storage, value, null, propertyName);

        protected virtual bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
            => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    public static class ViewModelLocationProvider
    {
        private static readonly Dictionary<string, Type> _registrations = new Dictionary<string, Type>();
        private static Func<object, Type, object> _factory = (view, type) => Activator.CreateInstance(type);

        /// <summary>Maps a view (by the text its type's ToString gives) to a view model type.</summary>
        public static void Register(string viewTypeName, Type viewModelType)
        {
            lock (_registrations)
            {
                _registrations[viewTypeName] = viewModelType;
            }
        }

        public static void Register<TView, TViewModel>() => Register(typeof(TView).ToString(), typeof(TViewModel));

        public static void SetDefaultViewModelFactory(Func<object, Type, object> factory) => _factory = factory;

        public static void SetDefaultViewModelFactory(Func<Type, object> factory) => _factory = (view, type) => factory(type);

        /// <summary>Registered type, else X.Views.FooView -> X.ViewModels.FooViewModel in the view's assembly, else null.</summary>
        public static Type GetViewModelType(Type viewType)
        {
            lock (_registrations)
            {
                if (_registrations.TryGetValue(viewType.ToString(), out Type registered))
                {
                    return registered;
                }
            }
            string name = viewType.FullName?.Replace(".Views.", ".ViewModels.");
            if (name == null)
            {
                return null;
            }
            name += name.EndsWith("View", StringComparison.Ordinal) ? "Model" : "ViewModel";
            return viewType.Assembly.GetType(name);
        }

        /// <summary>Creates the view's view model and hands it to <paramref name="setDataContext"/>; nothing when none is found.</summary>
        public static void AutoWireViewModelChanged(object view, Action<object, object> setDataContext)
        {
            Type viewModelType = GetViewModelType(view.GetType());
            if (viewModelType != null)
            {
                setDataContext(view, _factory(view, viewModelType));
            }
        }

        /// <summary>Autowires a control whose DataContext is still null unless AutoWireViewModel says false.</summary>
        internal static void AutoWireIfNeeded(object view)
        {
            if (view is StyledElement element && element.DataContext == null && ViewModelLocator.GetAutoWireViewModel(element) != false)
            {
                AutoWireViewModelChanged(element, ViewModelLocator.Bind);
            }
        }
    }

    /// <summary>Attached property: AutoWireViewModel="True" sets the control's DataContext to its view model.</summary>
    public static class ViewModelLocator
    {
        public static readonly AttachedProperty<bool?> AutoWireViewModelProperty =
            AvaloniaProperty.RegisterAttached<AvaloniaObject, bool?>("AutoWireViewModel", typeof(ViewModelLocator));

        static ViewModelLocator()
        {
            AutoWireViewModelProperty.Changed.AddClassHandler<StyledElement, bool?>((element, e) =>
            {
                if (e.NewValue.GetValueOrDefault() == true)
                {
                    ViewModelLocationProvider.AutoWireViewModelChanged(element, Bind);
                }
            });
        }

        public static bool? GetAutoWireViewModel(AvaloniaObject obj) => obj.GetValue(AutoWireViewModelProperty);

        public static void SetAutoWireViewModel(AvaloniaObject obj, bool? value) => obj.SetValue(AutoWireViewModelProperty, value);

        internal static void Bind(object view, object viewModel) => ((StyledElement)view).DataContext = viewModel;
    }
}
