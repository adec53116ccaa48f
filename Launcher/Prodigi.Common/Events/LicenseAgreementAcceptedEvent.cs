using Prism.Events;

namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>
    /// Published once the user accepted the licence agreement and the acceptance is saved.
    /// </summary>
    public sealed class LicenseAgreementAcceptedEvent : PubSubEvent
    {
    }
}
