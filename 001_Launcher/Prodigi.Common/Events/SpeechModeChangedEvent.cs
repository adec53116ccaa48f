namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>The speech mode setting changed.</summary>
    public sealed class SpeechModeChangedEvent : CrossApplicationEvent
    {
    }
}
