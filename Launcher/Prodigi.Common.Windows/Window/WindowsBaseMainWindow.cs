using System;
using Avalonia.Controls;
using Avalonia.Input;
using Prism.Ioc;
using Zaltaria.Prodigi.ProdigiCommon.Gesture.Events;
using Zaltaria.Prodigi.ProdigiCommon.Utils.Focus;
using Zaltaria.Prodigi.ProdigiCommon.Views;

namespace Zaltaria.Prodigi.Common.Windows.Window
{
    /// <summary>
    /// Base of the Windows main windows: gives them the Fluent look, keeps the focus on the active view, lets key presses
    /// through only while hot keys are allowed, and refocuses the active view on a two-finger tap.
    /// </summary>
    public abstract class WindowsBaseMainWindow : BaseMainWindow, IDisposable
    {
        protected readonly ProdigiFocusDispatcher _focusDispatcher;
        protected bool _allowHotKeyExecution;

        protected WindowsBaseMainWindow()
        {
            _focusDispatcher = ContainerLocator.Current?.IsRegistered<ProdigiFocusDispatcher>() == true
                ? ContainerLocator.Current.Resolve<ProdigiFocusDispatcher>()
                : new ProdigiFocusDispatcher();
            ProdigiFocusDispatcher.MainWindow = this;
            // The program's controls take the Fluent look.
            Styles.Add(new Avalonia.Themes.Fluent.FluentTheme());
            KeyDown += OnKeyDown;
        }

        protected virtual void OnActivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A key press reaches the views only while hot keys are allowed.
        /// </summary>
        protected virtual void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (!_allowHotKeyExecution)
            {
                e.Handled = true;
            }
        }

        protected virtual void OnTwoFingersTapEvent(object sender, ProdigiTwoFingersTapEventArgs e)
        {
            _focusDispatcher.RefocusActiveView(true);
        }

        public virtual void Dispose()
        {
            KeyDown -= OnKeyDown;
        }
    }
}
