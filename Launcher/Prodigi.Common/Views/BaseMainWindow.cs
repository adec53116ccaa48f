using Avalonia.Controls;

namespace Zaltaria.Prodigi.ProdigiCommon.Views
{
    /// <summary>
    /// Base of the programs' main windows: Show can be overridden, and the application calls it
    /// through this type.
    /// </summary>
    public abstract class BaseMainWindow : Window
    {
        public new virtual void Show() => base.Show();
    }
}
