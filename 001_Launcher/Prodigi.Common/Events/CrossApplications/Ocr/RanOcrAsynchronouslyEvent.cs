namespace Zaltaria.Prodigi.ProdigiCommon.Events.CrossApplications.Ocr
{
    /// <summary>An asynchronous text recognition finished.</summary>
    public sealed class RanOcrAsynchronouslyEvent : CrossApplicationEvent
    {
    }
}
