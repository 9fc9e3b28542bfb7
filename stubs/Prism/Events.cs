/*
 * Stand-in for Prism 4's event aggregator (see ViewModel.cs): one event object per type, and each
 * Publish calls every subscriber in the order it subscribed, on the publishing thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Practices.Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> _events = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : new()
        {
            lock (_events)
            {
                object existing;
                if (!_events.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    _events[typeof(TEventType)] = existing;
                }
                return (TEventType)existing;
            }
        }
    }

    public class CompositePresentationEvent<TPayload>
    {
        private readonly List<Action<TPayload>> _subscribers = new List<Action<TPayload>>();

        public void Subscribe(Action<TPayload> action)
        {
            // Subscribe returns nothing here and holds the action strongly. Prism's Subscribe
            // returns a SubscriptionToken and by default keeps only a weak reference.
            lock (_subscribers) _subscribers.Add(action);
        }

        public void Publish(TPayload payload)
        {
            List<Action<TPayload>> subscribers;
            lock (_subscribers) subscribers = _subscribers.ToList();
            foreach (var action in subscribers)
            {
                action(payload);
            }
        }
    }
}
