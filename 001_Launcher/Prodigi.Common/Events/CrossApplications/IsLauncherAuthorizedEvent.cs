namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications
{
    /// <summary>Outcome of the launcher's authorization (payload: bool, published with PublishCrossApplicationEvent).</summary>
    public sealed class IsLauncherAuthorizedEvent : CrossApplicationEvent
    {
        public override string EventId => StringTable.Lookup(-2133426602);
    }
}
