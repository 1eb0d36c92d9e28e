/*
 * Delivers in-process events to handlers grouped by the generic type argument at the call site,
 * not by the event object's runtime type. Subscribe adds a handler to that type's list and returns
 * a disposable that removes it. Publish copies the list under its lock, then calls each handler
 * synchronously.
 */
using System.Collections.Concurrent;

namespace DesktopClient.Shared.Events;

public class EventBus : IEventBus
{
    public void Publish<TEventData>(TEventData e)
    {
        var eventType = typeof(TEventData);
        // If nothing ever subscribed to this type, publishing does nothing.
        if (_subscribers.TryGetValue(eventType, out var subscriberList))
        {
            List<object> subscribersCopy;
            lock (subscriberList)
            {
                // Copy the subscribers to avoid locking during iteration
                subscribersCopy = subscriberList.ToList();
            }
            // Handlers run outside the lock, so they may subscribe or dispose; such changes apply
            // from the next Publish.
            foreach (var subscriber in subscribersCopy)
            {
                if (subscriber is Subscription<TEventData> subscription)
                    subscription.Action(e);
            }
        }
    }

    public IDisposable Subscribe<TEventData>(Action<TEventData> action)
    {
        var eventType = typeof(TEventData);
        var subscription = new Subscription<TEventData>(action);
        // A type's list stays in the dictionary after its last subscription is removed.
        var subscriberList = _subscribers.GetOrAdd(eventType, new List<object>());

        lock (subscriberList)
            subscriberList.Add(subscription);

        // Return a disposable that unsubscribes when disposed
        return new Unsubscriber(() =>
        {
            lock (subscriberList)
                subscriberList.Remove(subscription);
        });
    }

    private sealed class Subscription<TEventData>(Action<TEventData> action)
    {
        public Action<TEventData> Action { get; } = action;
    }

    private sealed class Unsubscriber : IDisposable
    {
        private readonly Action _cleanupAction;
        private bool _disposed;

        public Unsubscriber(Action cleanupAction)
        {
            _cleanupAction = cleanupAction;
        }

        public void Dispose()
        {
            // Repeated Dispose calls do nothing after the first.
            if (!_disposed)
            {
                _cleanupAction();
                _disposed = true;
            }
        }
    }

    private readonly ConcurrentDictionary<Type, List<object>> _subscribers = new();
}
