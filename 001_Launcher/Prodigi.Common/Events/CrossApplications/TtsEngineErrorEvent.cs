namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications
{
    /// <summary>The text-to-speech engine failed (payload: the error text).</summary>
    public sealed class TtsEngineErrorEvent : CrossApplicationEvent
    {
    }
}
