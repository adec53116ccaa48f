using System;
using System.Threading;
using System.Threading.Tasks;
using EventBusProto;
using Grpc.Core;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service.Clients
{
    public interface IProdigiGrpcEventBusClient
    {
        /// <summary>Sends the event to every other bus subscriber.</summary>
        Task PublishAsync(CrossApplicationEventPayload payload);

        /// <summary>
        /// Subscribes under the id; returns once the bus has registered the subscription, then hands
        /// each event the others publish to onEvent until the token is cancelled.
        /// </summary>
        Task SubscribeAsync(string subscriberId, Action<CrossApplicationEventPayload> onEvent, CancellationToken cancellationToken);
    }

    public sealed class ProdigiGrpcEventBusClient : IProdigiGrpcEventBusClient
    {
        private readonly GrpcEventBusService.GrpcEventBusServiceClient _client = new(ProdigiGrpcChannel.Create());

        public async Task PublishAsync(CrossApplicationEventPayload payload) =>
            await _client.PublishAsync(new BusEvent { EventId = payload.EventId, Payload = payload.Payload ?? string.Empty, SenderId = payload.SenderId ?? string.Empty });

        public async Task SubscribeAsync(string subscriberId, Action<CrossApplicationEventPayload> onEvent, CancellationToken cancellationToken)
        {
            AsyncServerStreamingCall<BusEvent> call = _client.Subscribe(new SubscribeRequest { SubscriberId = subscriberId }, cancellationToken: cancellationToken);
            _ = Task.Run(async () =>
            {
                using (call)
                {
                    try
                    {
                        while (await call.ResponseStream.MoveNext(cancellationToken))
                        {
                            BusEvent busEvent = call.ResponseStream.Current;
                            onEvent(new CrossApplicationEventPayload(busEvent.EventId, busEvent.Payload, busEvent.SenderId));
                        }
                    }
                    catch (Exception e) when (!cancellationToken.IsCancellationRequested)
                    {
                        NLogger.Warn("The event bus subscription ended", e);
                    }
                    catch (Exception)
                    {
                        // Cancelled: the subscriber left the bus.
                    }
                }
            });
            // The service sends its headers once the subscription is registered; a call that ended
            // instead has its status.
            await call.ResponseHeadersAsync;
            Status? status = null;
            try
            {
                status = call.GetStatus();
            }
            catch (InvalidOperationException)
            {
                // Still open: subscribed.
            }
            if (status.HasValue)
            {
                throw new RpcException(status.Value);
            }
        }
    }
}
