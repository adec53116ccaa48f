namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr
{
    /// <summary>Another application asks for an asynchronous text recognition.</summary>
    public sealed class RunOcrAsynchronouslyEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133427733);
    }
}
