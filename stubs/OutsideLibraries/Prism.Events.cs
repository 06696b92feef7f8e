// Stand-in for Prism (not served here): the members this client calls, written from its callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Prism.Events
{
    /// <summary>Identifies one subscription; compared by reference only.</summary>
    public class SubscriptionToken
    {
    }

    /// <summary>Base of every event the aggregator hands out.</summary>
    public abstract class EventBase
    {
    }

    /// <summary>Event with a payload; subscribers run on the publisher's thread and are held strongly.</summary>
    public class PubSubEvent<TPayload> : EventBase
    {
        private readonly object _gate = new object();
        private readonly List<KeyValuePair<SubscriptionToken, Action<TPayload>>> _subscribers = new List<KeyValuePair<SubscriptionToken, Action<TPayload>>>();

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            var token = new SubscriptionToken();
            lock (_gate)
            {
                _subscribers.Add(new KeyValuePair<SubscriptionToken, Action<TPayload>>(token, action));
            }
            return token;
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (_gate)
            {
                _subscribers.RemoveAll(s => s.Key == token);
            }
        }

        public void Publish(TPayload payload)
        {
            KeyValuePair<SubscriptionToken, Action<TPayload>>[] copy;
            lock (_gate)
            {
                copy = _subscribers.ToArray();
            }
            foreach (var subscriber in copy)
            {
                subscriber.Value(payload);
            }
        }
    }

    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    /// <summary>Keeps one event object per event type.</summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly ConcurrentDictionary<Type, EventBase> _events = new ConcurrentDictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new() =>
            (TEventType)_events.GetOrAdd(typeof(TEventType), _ => new TEventType());
    }
}
