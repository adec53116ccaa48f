namespace Zaltaria.Prodigi.ProdigiCommon.Events.Foreground
{
    /// <summary>The camera application came to the foreground.</summary>
    public sealed class CameraForegroundEvent : CrossApplicationEvent
    {
    }
}
