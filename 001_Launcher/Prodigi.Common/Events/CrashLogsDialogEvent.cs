namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>New crash logs were found (payload: true when the check came from a new event log entry).</summary>
    public sealed class CrashLogsDialogEvent : global::Prism.Events.PubSubEvent<bool>
    {
    }
}
