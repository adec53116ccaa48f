namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>The sound setting changed.</summary>
    public sealed class SoundChangedEvent : CrossApplicationEvent
    {
    }
}
