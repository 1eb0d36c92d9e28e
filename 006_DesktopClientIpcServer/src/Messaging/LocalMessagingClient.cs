/*
 * Delivers in-process messages to handlers keyed by message type. Each handler is also filed under
 * the user name of the pipe client whose context was current when it subscribed. Publish without a
 * name reaches every handler for the type, while the overload with a client name reaches only that
 * client's handlers. One lock guards both dictionaries, and publishing works on a copied handler
 * list. Disposing a subscription removes its handler from both maps and prunes empty entries.
 */
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Ipc.Server.Messaging;

internal class LocalMessagingClient : ILocalSubscriber, ILocalPublisher
{
    /// <summary>
    /// Every handler per message type, whichever client registered it.
    /// </summary>
    private readonly Dictionary<Type, List<Action<object>>> _subscriptions = [];
    /// <summary>
    /// The same handlers grouped by client user name, then by message type; each handler sits in
    /// both maps.
    /// </summary>
    private readonly Dictionary<string, Dictionary<Type, List<Action<object>>>> _clientName2Type2Subscriptions = [];
    private readonly ILogger _logger;
    private readonly object _lock = new();

    public LocalMessagingClient(ILogger<LocalMessagingClient> logger)
    {
        _logger = logger;
    }

    public Task Publish<T>(T message)
    {
        List<Action<object>> handlers;

        lock (_lock)
        {
            if (!_subscriptions.TryGetValue(typeof (T), out var actions))
            {
                return Task.CompletedTask;
            }

            // Copied under the lock so subscriptions added or disposed while handlers run cannot
            // change the list being iterated.
            handlers = actions.ToList();
        }

        return PublishEvents(message, handlers);
    }

    public Task Publish<T>(string clientName, T message)
    {
        List<Action<object>> handlers;

        lock (_lock)
        {
            if (!_clientName2Type2Subscriptions.TryGetValue(clientName, out var type2Subscriptions))
            {
                return Task.CompletedTask;
            }

            if (!type2Subscriptions.TryGetValue(typeof (T), out var actions))
            {
                return Task.CompletedTask;
            }

            handlers = actions.ToList();
        }

        return PublishEvents(message, handlers);
    }

    private Task PublishEvents<T>(T message, List<Action<object>> handlers)
    {
        // Handlers run one after another on a thread-pool task. A handler that throws is logged at
        // debug level and the rest still run, so handler errors do not fault the returned task.
        return Task.Run(() =>
        {
            foreach (var handler in handlers)
            {
                try
                {
                    handler?.Invoke(message);
                }
                catch (Exception ex)
                {
                    _logger.LogDebug(ex,
                        "Publishing message failed. | Type={Type} | Error={Message}",
                        typeof (T), ex.Message);
                }
            }
        });
    }

    // Subscribe
    public IDisposable Subscribe<T>(Action<T> handler)
    {
        // Relies on Context.Current having been set by the pipe read loop for the message being
        // handled; the handler is filed under that user name.
        var clientName = Context.Current.UserName;
        var type = typeof (T);
        var subscription = Subscription.Create(handler, Guid.NewGuid().ToString());

        // Hooked before the handler is stored, so disposing the returned subscription calls back
        // here to remove it.
        subscription.Disposed += OnSubscriptionDisposed;

        lock (_lock)
        {
            if (_subscriptions.TryGetValue(type, out var subscriptions))
            {
                subscriptions.Add(subscription.Handler);
            }
            else
            {
                _subscriptions.Add(type, [subscription.Handler]);
            }

            if (!_clientName2Type2Subscriptions.TryGetValue(clientName, out var type2Subscriptions))
            {
                type2Subscriptions = new Dictionary<Type, List<Action<object>>>();
                _clientName2Type2Subscriptions.Add(clientName, type2Subscriptions);
            }

            if (type2Subscriptions.TryGetValue(type, out var clientSubscriptions))
            {
                clientSubscriptions.Add(subscription.Handler);
            }
            else
            {
                type2Subscriptions.Add(type, [subscription.Handler]);
            }
        }

        return subscription;
    }

    private void OnSubscriptionDisposed(object? sender, EventArgs e)
    {
        var subscription = (sender as Subscription)!;

        lock (_lock)
        {
            _subscriptions[subscription.Type]
                .Remove(subscription.Handler);

            if (_subscriptions[subscription.Type].Count == 0)
            {
                _subscriptions.Remove(subscription.Type);
            }

            // The handler is removed from every client's list for the type wherever it is found.
            // The dictionary is copied first because entries may be removed during the loop.
            foreach (var pair in _clientName2Type2Subscriptions.ToList())
            {
                if (!pair.Value.TryGetValue(subscription.Type, out var clientSubscriptions))
                {
                    continue;
                }

                clientSubscriptions.Remove(subscription.Handler);

                if (clientSubscriptions.Count == 0)
                {
                    pair.Value.Remove(subscription.Type);
                }

                if (pair.Value.Count == 0)
                {
                    _clientName2Type2Subscriptions.Remove(pair.Key);
                }
            }
        }
    }
}
