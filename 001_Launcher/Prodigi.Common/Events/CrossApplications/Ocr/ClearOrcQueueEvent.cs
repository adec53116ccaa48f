namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr
{
    /// <summary>Another application asks to clear the text recognition queue.</summary>
    public sealed class ClearOrcQueueEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133427829);
    }
}
