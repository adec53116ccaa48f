namespace Zaltaria.Prodigi.ProdigiCommon.Utils.Focus.Interfaces
{
    /// <summary>
    /// A window that view models ask to move the keyboard focus back to the active view.
    /// </summary>
    public interface IFocusableViewEventListener
    {
        ProdigiFocusDispatcher FocusDispatcher { get; }
    }
}
