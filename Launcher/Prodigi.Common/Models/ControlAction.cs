namespace Zaltaria.Prodigi.ProdigiCommon.Models
{
    /// <summary>
    /// What a key or a banner button asks of the selected menu item.
    /// </summary>
    public enum ControlAction
    {
        None,
        Decrease,
        Increase
    }
}
