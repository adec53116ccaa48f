namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>The speech rate setting changed.</summary>
    public sealed class SpeechRateChangedEvent : CrossApplicationEvent
    {
    }
}
