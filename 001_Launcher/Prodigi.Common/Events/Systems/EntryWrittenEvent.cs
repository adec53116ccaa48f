namespace Zaltaria.Prodigi.ProdigiCommon.Events.Systems
{
    /// <summary>A new entry was written to the operating system's event log.</summary>
    public sealed class EntryWrittenEvent : global::Prism.Events.PubSubEvent
    {
    }
}
