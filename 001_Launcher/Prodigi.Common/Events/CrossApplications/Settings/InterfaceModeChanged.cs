namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Settings
{
    /// <summary>The interface mode changed.</summary>
    public sealed class InterfaceModeChanged : CrossApplicationEvent
    {
    }
}
