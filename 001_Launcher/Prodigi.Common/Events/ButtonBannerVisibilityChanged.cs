namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>The button banner was shown or hidden (payload: bool).</summary>
    public sealed class ButtonBannerVisibilityChanged : CrossApplicationEvent
    {
    }
}
