/*
 * Fans events out between gRPC clients. Publish puts each event into the queue of every open
 * subscriber except the sender and releases that subscriber's semaphore once. Subscribe holds its
 * stream open, wakes on the semaphore and drains the queue to its client. Both calls share the
 * subscriber table, keyed by subscriber id. An entry exists only while its Subscribe call runs, so
 * an event published before a subscriber registers never reaches it.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using EventBusProto;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace Zaltaria.Prodigi.Grpc.Service.Services
{
    /// <summary>
    /// The cross-application event bus: each subscriber gets, in order, every event published by the
    /// others (never its own) while its stream is open.
    /// </summary>
    public sealed class EventBusService : GrpcEventBusService.GrpcEventBusServiceBase
    {
        private sealed class Subscriber
        {
            public readonly ConcurrentQueue<BusEvent> Queue = new();
            /// <summary>
            /// Starts at zero and is released once per queued event. One wake may drain several
            /// events, and the counts left over only cause passes that find the queue empty.
            /// </summary>
            public readonly SemaphoreSlim Signal = new(0);
        }

        private readonly ConcurrentDictionary<string, Subscriber> _subscribers = new();

        public override Task<Empty> Publish(BusEvent request, ServerCallContext context)
        {
            foreach (KeyValuePair<string, Subscriber> subscriber in _subscribers)
            {
                if (subscriber.Key != request.SenderId)
                {
                    subscriber.Value.Queue.Enqueue(request);
                    subscriber.Value.Signal.Release();
                }
            }
            return Task.FromResult(new Empty());
        }

        public override async Task Subscribe(SubscribeRequest request, IServerStreamWriter<BusEvent> responseStream, ServerCallContext context)
        {
            var subscriber = new Subscriber();
            // A second Subscribe with the same id replaces the first entry, and the earlier stream
            // then gets no new events.
            _subscribers[request.SubscriberId] = subscriber;
            // The finally removes only the pair holding this call's own Subscriber, so an entry
            // that has replaced it under the same id stays registered.
            try
            {
                // The headers tell the subscriber that it now receives the events.
                await context.WriteResponseHeadersAsync(new Metadata());
                while (!context.CancellationToken.IsCancellationRequested)
                {
                    await subscriber.Signal.WaitAsync(context.CancellationToken);
                    while (subscriber.Queue.TryDequeue(out BusEvent busEvent))
                    {
                        // Writes happen one at a time in this loop, so the client receives events
                        // in queue order.
                        await responseStream.WriteAsync(busEvent);
                    }
                }
            }
            catch (System.OperationCanceledException)
            {
                // The subscriber left.
            }
            finally
            {
                ((ICollection<KeyValuePair<string, Subscriber>>)_subscribers).Remove(new KeyValuePair<string, Subscriber>(request.SubscriberId, subscriber));
            }
        }
    }
}
