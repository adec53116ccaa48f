using Newtonsoft.Json;
using Zaltaria.Prodigi.ProdigiCommon.Events;

namespace Zaltaria.Prodigi.ProdigiCommon.Extensions
{
    public static class CrossApplicationEventExtensions
    {
        /// <summary>Publishes the value locally; the gRPC host forwards it to the bus when the event is shared.</summary>
        public static void PublishCrossApplicationEvent<T>(this CrossApplicationEvent crossApplicationEvent, T payload) =>
            crossApplicationEvent.Publish(new CrossApplicationEventPayload(crossApplicationEvent.EventId, JsonConvert.SerializeObject(payload)));
    }
}
