namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>The launcher is closing; the other applications close too.</summary>
    public sealed class LauncherShutdownEvent : CrossApplicationEvent
    {
    }
}
