namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr
{
    /// <summary>A file is to be left out of the workspace watcher.</summary>
    public sealed class ExcludeFromWorkspaceWatcherEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133427822);
    }
}
