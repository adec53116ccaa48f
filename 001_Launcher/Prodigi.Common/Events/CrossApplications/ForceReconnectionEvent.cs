namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications
{
    /// <summary>The applications reconnect to the gRPC services.</summary>
    public sealed class ForceReconnectionEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133426613);
    }
}
