using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;

namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Focus
{
    /// <summary>
    /// Keeps the keyboard focus on the view that is shown: the view most recently set active
    /// gets it back whenever the window is activated again.
    /// </summary>
    public sealed class ProdigiFocusDispatcher
    {
        private Control? _activeView;

        /// <summary>The program's main window, set when it is made; null before.</summary>
        public static Window? MainWindow { get; set; }

        public void SetActiveView(Control? view)
        {
            _activeView = view;
            RefocusActiveView(false);
        }

        public void RefocusActiveView(bool immediately)
        {
            Control? view = _activeView;
            if (view is null)
            {
                return;
            }

            if (immediately)
            {
                view.Focus(NavigationMethod.Tab);
            }
            else
            {
                Dispatcher.UIThread.Post(() => view.Focus(NavigationMethod.Tab), DispatcherPriority.Input);
            }
        }
    }
}
