namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>The locator theme changed.</summary>
    public sealed class LocatorThemeChanged : CrossApplicationEvent
    {
    }
}
