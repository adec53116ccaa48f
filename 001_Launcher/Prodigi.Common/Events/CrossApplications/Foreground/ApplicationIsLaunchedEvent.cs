namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Foreground
{
    /// <summary>An application was launched.</summary>
    public sealed class ApplicationIsLaunchedEvent : CrossApplicationEvent
    {
    }
}
