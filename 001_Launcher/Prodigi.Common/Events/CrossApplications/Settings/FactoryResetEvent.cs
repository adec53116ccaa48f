namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings
{
    /// <summary>The settings were reset to their factory values.</summary>
    public sealed class FactoryResetEvent : CrossApplicationEvent
    {
    }
}
