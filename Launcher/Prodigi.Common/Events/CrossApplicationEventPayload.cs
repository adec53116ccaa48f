using Newtonsoft.Json;
using Prism.Events;

namespace Zaltaria.Prodigi.ProdigiCommon.Events
{
    /// <summary>
    /// What travels on the cross-application event bus: the event's id, its value as JSON and the
    /// bus subscriber that sent it (null while the event has only been published locally).
    /// </summary>
    public sealed class CrossApplicationEventPayload
    {
        public CrossApplicationEventPayload(string eventId, string payload, string? senderId = null)
        {
            EventId = eventId;
            Payload = payload;
            SenderId = senderId;
        }

        public string EventId { get; }

        public string Payload { get; }

        public string? SenderId { get; }

        public T GetPayload<T>() => string.IsNullOrEmpty(Payload) ? default : JsonConvert.DeserializeObject<T>(Payload);
    }

    /// <summary>
    /// An event shared with the other applications through the event bus; its id names it on the
    /// bus (the type name unless the event gives another).
    /// </summary>
    public abstract class CrossApplicationEvent : PubSubEvent<CrossApplicationEventPayload>
    {
        public virtual string EventId => GetType().Name;
    }
}
