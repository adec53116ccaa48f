namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings
{
    /// <summary>The colour theme changed.</summary>
    public sealed class ColorThemeChanged : CrossApplicationEvent
    {
    }
}
