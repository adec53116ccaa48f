// Stand-in for Prism (Prism.Events), written from the program's calls: an in-process event
// aggregator. Subscribers are held by strong references.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Threading;

namespace Prism.Events
{
    public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

    public interface IEventAggregator
    {
        TEvent GetEvent<TEvent>() where TEvent : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEvent GetEvent<TEvent>() where TEvent : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEvent), out EventBase e)) _events[typeof(TEvent)] = e = new TEvent();
                return (TEvent)e;
            }
        }
    }

    /// <summary>Disposing it unsubscribes.</summary>
    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribe;
        public SubscriptionToken(Action<SubscriptionToken> unsubscribe) => _unsubscribe = unsubscribe;

        public void Dispose()
        {
            _unsubscribe?.Invoke(this);
            _unsubscribe = null;
        }
    }

    public abstract class EventBase
    {
        private sealed class Subscription
        {
            public SubscriptionToken Token;
            public Delegate Action;
            public ThreadOption Option;
            public Func<object, bool> Filter;
            public Action<object> Run;
        }

        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        protected SubscriptionToken InternalSubscribe(Delegate action, ThreadOption option, Func<object, bool> filter, Action<object> run)
        {
            var s = new Subscription { Token = new SubscriptionToken(Unsubscribe), Action = action ?? throw new ArgumentNullException(nameof(action)), Option = option, Filter = filter, Run = run };
            lock (_subscriptions) _subscriptions.Add(s);
            return s.Token;
        }

        /// <summary>UIThread: run now on the UI thread, else posted to it; BackgroundThread: Task.Run.</summary>
        protected void InternalPublish(object payload)
        {
            Subscription[] subscriptions;
            lock (_subscriptions) subscriptions = _subscriptions.ToArray();
            foreach (Subscription s in subscriptions.Where(s => s.Filter == null || s.Filter(payload)))
            {
                if (s.Option == ThreadOption.BackgroundThread) Task.Run(() => s.Run(payload));
                else if (s.Option == ThreadOption.UIThread && !Dispatcher.UIThread.CheckAccess()) Dispatcher.UIThread.Post(() => s.Run(payload));
                else s.Run(payload);
            }
        }

        private void RemoveWhere(Predicate<Subscription> match)
        {
            lock (_subscriptions) _subscriptions.RemoveAll(match);
        }

        private bool ContainsWhere(Func<Subscription, bool> match)
        {
            lock (_subscriptions) return _subscriptions.Any(match);
        }

        protected void InternalUnsubscribe(Delegate action) => RemoveWhere(s => Equals(s.Action, action));
        protected bool InternalContains(Delegate action) => ContainsWhere(s => Equals(s.Action, action));
        public virtual void Unsubscribe(SubscriptionToken token) => RemoveWhere(s => s.Token == token);
        public virtual bool Contains(SubscriptionToken token) => ContainsWhere(s => s.Token == token);
    }

    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
            => InternalSubscribe(action, threadOption, null, _ => action());

        public SubscriptionToken Subscribe(Action action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread);
        public virtual void Publish() => InternalPublish(null);
        public virtual void Unsubscribe(Action subscriber) => InternalUnsubscribe(subscriber);
        public virtual bool Contains(Action subscriber) => InternalContains(subscriber);
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption = ThreadOption.PublisherThread, bool keepSubscriberReferenceAlive = false)
            => Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive) => Subscribe(action, ThreadOption.PublisherThread, false, null);
        public SubscriptionToken Subscribe(Action<TPayload> action, Predicate<TPayload> filter) => Subscribe(action, ThreadOption.PublisherThread, false, filter);

        public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
            => InternalSubscribe(action, threadOption, filter == null ? (Func<object, bool>)null : p => filter((TPayload)p), p => action((TPayload)p));

        public virtual void Publish(TPayload payload) => InternalPublish(payload);
        public virtual void Unsubscribe(Action<TPayload> subscriber) => InternalUnsubscribe(subscriber);
        public virtual bool Contains(Action<TPayload> subscriber) => InternalContains(subscriber);
    }
}
