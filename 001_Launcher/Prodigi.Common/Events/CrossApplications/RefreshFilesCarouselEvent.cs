namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications
{
    /// <summary>The files carousel is to be refreshed.</summary>
    public sealed class RefreshFilesCarouselEvent : CrossApplicationEvent
    {
    }
}
