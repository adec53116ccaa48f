using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Configuration;
using Prism.Events;
using Zaltaria.Prodigi.ProdigiCommon.Events;
using Zaltaria.Prodigi.ProdigiCommon.Service.Clients;
using Zaltaria.Prodigi.ProdigiCommon.Utils;

namespace Zaltaria.Prodigi.ProdigiCommon.Service
{
    /// <summary>
    /// Starts an application's gRPC side: binds its services, subscribes to the event bus and relays
    /// the shared events both ways (a local event goes to the bus with its id; a bus event comes back
    /// as the local event of that id).
    /// </summary>
    public abstract class BaseGrpcStarterService : IDisposable
    {
        /// <summary>How long Dispose waits for events still on their way to the bus.</summary>
        private static readonly TimeSpan PendingPublishTimeout = TimeSpan.FromSeconds(2);

        protected readonly IProdigiGrpcEventBusClient _eventBusClient;
        protected readonly IEventAggregator _eventAggregator;
        protected readonly IConfiguration _configuration;

        private readonly string _subscriberId = $"{NLogger.LogName}-{Guid.NewGuid():N}";
        private readonly ConcurrentDictionary<string, Action<CrossApplicationEventPayload>> _sharedEvents = new();
        private readonly List<(EventBase Event, SubscriptionToken Token)> _localSubscriptions = new();
        private readonly ConcurrentDictionary<Task, bool> _pendingPublishes = new();
        private CancellationTokenSource? _busSubscription;

        protected BaseGrpcStarterService(IProdigiGrpcEventBusClient eventBusClient, IEventAggregator eventAggregator, IConfiguration configuration)
        {
            _eventBusClient = eventBusClient;
            _eventAggregator = eventAggregator;
            _configuration = configuration;
        }

        /// <summary>
        /// Binds (before returning; a failure throws here), then subscribes to the bus and starts
        /// forwarding the shared local events.
        /// </summary>
        public Task Start()
        {
            BindGrpcServices();
            return SubscribeAsync();
        }

        private async Task SubscribeAsync()
        {
            _busSubscription = new CancellationTokenSource();
            try
            {
                await _eventBusClient.SubscribeAsync(_subscriberId, PropagateEvents, _busSubscription.Token);
            }
            catch (Exception e)
            {
                NLogger.Error("Could not subscribe to the event bus", e);
            }
            RegisterEventToPublishToEventBus();
        }

        public abstract void BindGrpcServices();

        /// <summary>Calls PropagateEventToGrpc for each event the application shares.</summary>
        protected abstract void RegisterEventToPublishToEventBus();

        /// <summary>
        /// Shares the event: its local publications go to the bus, and its id coming from the bus is
        /// published locally by PropagateEvents.
        /// </summary>
        protected void PropagateEventToGrpc<T>() where T : CrossApplicationEvent, new()
        {
            T sharedEvent = _eventAggregator.GetEvent<T>();
            string eventId = sharedEvent.EventId;
            _sharedEvents[eventId] = payload => sharedEvent.Publish(payload);
            // A payload with a sender came from the bus; only local publications are sent.
            SubscriptionToken token = sharedEvent.Subscribe(payload =>
            {
                if (payload?.SenderId == null)
                {
                    Forward(new CrossApplicationEventPayload(eventId, payload?.Payload, _subscriberId));
                }
            }, ThreadOption.PublisherThread, true);
            lock (_localSubscriptions)
            {
                _localSubscriptions.Add((sharedEvent, token));
            }
        }

        private void Forward(CrossApplicationEventPayload payload)
        {
            Task publish = Task.Run(async () =>
            {
                try
                {
                    await _eventBusClient.PublishAsync(payload);
                }
                catch (Exception e)
                {
                    NLogger.Warn($"Could not send event {payload.EventId} to the event bus", e);
                }
            });
            _pendingPublishes[publish] = true;
            publish.ContinueWith(t => _pendingPublishes.TryRemove(t, out _));
        }

        /// <summary>A bus event (never one this application sent) comes out as the shared local event of its id.</summary>
        protected virtual void PropagateEvents(CrossApplicationEventPayload payload)
        {
            if (_sharedEvents.TryGetValue(payload.EventId, out Action<CrossApplicationEventPayload> publish))
            {
                publish(payload);
            }
        }

        /// <summary>Stops receiving the bus's events.</summary>
        public void UnsubscribeToRPCEventBus()
        {
            _busSubscription?.Cancel();
        }

        public virtual void Dispose()
        {
            Task.WaitAll(_pendingPublishes.Keys.ToArray(), PendingPublishTimeout);
            UnsubscribeToRPCEventBus();
            lock (_localSubscriptions)
            {
                foreach ((EventBase sharedEvent, SubscriptionToken token) in _localSubscriptions)
                {
                    sharedEvent.Unsubscribe(token);
                }
                _localSubscriptions.Clear();
            }
        }
    }
}
