// Stand-in for Prism (Prism.Events), written from the program's calls: an in-process event
// aggregator. Subscribers are held by strong references.
using System;
using System.Collections.Generic;
using Avalonia.Threading;

namespace Prism.Events;

public enum ThreadOption { PublisherThread, UIThread }

public interface IEventAggregator
{
    TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
}

public class EventAggregator : IEventAggregator
{
    private readonly Dictionary<Type, EventBase> _events = new();

    public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
    {
        lock (_events)
        {
            if (!_events.TryGetValue(typeof(TEvent), out EventBase e)) _events[typeof(TEvent)] = e = new TEvent();
            return (TEvent)e;
        }
    }
}

/// <summary>Names a subscription for Unsubscribe.</summary>
public sealed class SubscriptionToken { }

public abstract class EventBase
{
    private readonly List<(SubscriptionToken Token, ThreadOption Option, Action<object> Run)> _subscriptions = new();

    protected SubscriptionToken InternalSubscribe(ThreadOption option, Action<object> run)
    {
        var token = new SubscriptionToken();
        lock (_subscriptions) _subscriptions.Add((token, option, run));
        return token;
    }

    /// <summary>UIThread: run now on the UI thread, else posted to it.</summary>
    protected void InternalPublish(object payload)
    {
        (SubscriptionToken Token, ThreadOption Option, Action<object> Run)[] subscriptions;
        lock (_subscriptions) subscriptions = _subscriptions.ToArray();
        foreach (var s in subscriptions)
        {
            // Prism posts UIThread subscriptions to the UI thread's synchronization context even
            // when publishing from that thread, so they run later; here they run at once, before
            // Publish returns.
            if (s.Option == ThreadOption.UIThread && !Dispatcher.UIThread.CheckAccess()) Dispatcher.UIThread.Post(() => s.Run(payload));
            else s.Run(payload);
        }
    }

    public void Unsubscribe(SubscriptionToken token)
    {
        lock (_subscriptions) _subscriptions.RemoveAll(s => s.Token == token);
    }
}

public class PubSubEvent : EventBase
{
    public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread)
        => InternalSubscribe(threadOption, _ => action());

    public void Publish() => InternalPublish(null);
}

public class PubSubEvent<TPayload> : EventBase
{
    /// <summary>
    /// keepSubscriberReferenceAlive is ignored here; in Prism, false (the default) makes the event
    /// hold the action only by a weak reference.
    /// </summary>
    public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
        => InternalSubscribe(threadOption, p => action((TPayload)p));

    public void Publish(TPayload payload) => InternalPublish(payload);
}
