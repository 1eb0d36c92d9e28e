/*
 * Keeps local event subscriptions and mirrors them on the server over the shared IPC client.
 * Subscribe registers a handler under a fresh GUID and sends a subscribe message when connected.
 * Disposing the returned handle removes it and sends an unsubscribe. Incoming publish messages are
 * matched by subscription id, deserialized to the subscriber's event type, and delivered in
 * arrival order through a per-subscription queue drained by one background task. On disconnect the
 * sent-set is cleared, and on connect every registered subscription is sent again. One
 * non-reentrant async semaphore guards the collections, and handlers always run outside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Ipc.Common;
using DesktopClient.Ipc.Common.Helpers;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Newtonsoft.Json;

namespace DesktopClient.Ipc.Client.Messaging;

public interface ILocalSubscriberProxy
{
    public IDisposable Subscribe<T>(Action<T> handler);
}

public class SubscriberProxy<MessagingClientInterface> : ILocalSubscriberProxy, IServerMessagesProxy<MessagingClientInterface>, IMessagingSubscriber
{
    private readonly ILogger _logger;
    private readonly IClient _client;
    private readonly JsonSerializerSettings _jsonSerializerSettings;

    private readonly Type _messagingClientType = typeof(MessagingClientInterface);
    /// <summary>
    /// Every live subscription, keyed by id. Entries are added by Subscribe and removed on
    /// disposal, and these are the ones resent after a reconnect.
    /// </summary>
    private readonly Dictionary<string, Subscription> _id2Subscriptions = new();
    /// <summary>
    /// Subscriptions whose subscribe message went out on the current connection. It is checked so
    /// none is sent twice, and it is cleared on disconnect.
    /// </summary>
    private readonly HashSet<Subscription> _subscribedSubscriptions = new();

    /// <summary>
    /// A single-slot semaphore is not reentrant: code holding it must not wait for it again, which
    /// is why work that needs it is started with Task.Run.
    /// </summary>
    private readonly AsyncSemaphore _lock = new AsyncSemaphore(1);
    
    // Used to queue events such that subscribers will receive messages in correct order
    private readonly Dictionary<Subscription, Queue<Publish>> _processingSubscriptionEvents = new();
    
    
    /// <summary>
    /// The client events are hooked here, so messages and connection changes are tracked from the
    /// moment the proxy is resolved.
    /// </summary>
    public SubscriberProxy(ILogger<SubscriberProxy<MessagingClientInterface>> logger, IClient client, JsonSerializerSettings jsonSerializerSettings)
    {
        _logger = logger;
        _client = client;
        _jsonSerializerSettings = jsonSerializerSettings;
        
        _client.MessageReceived += OnMessageReceived;
        _client.Connected += OnClientConnected;
        _client.Disconnected += OnClientDisconnected;
    }


    /// <summary>
    /// Forgetting what was sent makes the next OnClientConnected resend every subscription on the
    /// new connection; the registered handlers themselves are kept.
    /// </summary>
    private void OnClientDisconnected(object? sender, EventArgs e)
    {
        using (_lock.Lock())
        {
            _subscribedSubscriptions.Clear();
        }
    }

    private void OnClientConnected(object? sender, EventArgs e)
    {
        using (_lock.Lock())
        {
            foreach (var (_, subscription) in _id2Subscriptions)
            {
                // Each send runs on its own task because SubscribeAsync takes the lock held here;
                // the tasks wait until this loop releases it.
                Task.Run(() => SubscribeAsync(subscription));
            }
        }
    }

    private void OnMessageReceived(object? sender, IMessage incomingMessage)
    {
        // Every message type other than Publish is ignored here.
        if (MetadataHelper.ExtractMessageType(incomingMessage.Metadata) != MessageType.Publish)
            return;
        
        _logger.LogTrace("Received publish message. | {@Message}", incomingMessage);

        var stringMessage = incomingMessage as Common.Streams.StringMessage;
        // Publish payloads must arrive as StringMessage; anything else throws on the thread that
        // raised MessageReceived.
        if (incomingMessage is not Common.Streams.StringMessage)
            throw new InvalidOperationException();
        
        var publishMsg = JsonConvert.DeserializeObject<Publish>(stringMessage!.Message, _jsonSerializerSettings);
        using (_lock.Lock())
        {
            // The lookup runs under the lock, so a concurrent disposal cannot remove the entry
            // midway; publishes for unknown or disposed ids are dropped.
            if (!_id2Subscriptions.TryGetValue(publishMsg.SubscriptionId, out var subscription))
            {
                //No active subscription found
                return;
            }
                
            // If this subscription is already processing an event,
            // queue the event such that it will be handled after current
            if (_processingSubscriptionEvents.TryGetValue(subscription, out var queue))
            {
                queue.Enqueue(publishMsg);
                return;
            }
            
            // Create a queue with event to handle for the subscription 
            queue = new Queue<Publish>(new[] { publishMsg });
            _processingSubscriptionEvents.Add(subscription, queue);
            // The queue is created and registered under the lock, so at most one drain task exists
            // per subscription. Example: publishes A then B arrive; A creates the queue and starts
            // the task, B finds the queue and is enqueued, so the handler sees A then B.
            Task.Run(() => RaiseEventsForSubscription(subscription, queue));
        }
    }

    /// <summary>
    /// Subscribers might modify queue. Use lock when modifying queue.
    /// </summary>
    private void RaiseEventsForSubscription(Subscription subscription, Queue<Publish> queue)
    {
        // Each dequeue and the final removal share one lock hold. A publish arriving as the queue
        // empties therefore either lands in this queue before the check, or, after removal, starts
        // a fresh task.
        while (true)
        {
            Publish? publishMsg;
            using (_lock.Lock())
            {
                if (!queue.TryDequeue(out publishMsg))
                {
                    // No events left, clean up and stop handling
                    _processingSubscriptionEvents.Remove(subscription);
                    break;
                }
            }
            
            try
            {
                // The payload is deserialized to the type the subscriber registered with. The
                // handler runs without the lock, so it may subscribe or dispose without
                // deadlocking.
                subscription.Handler?.Invoke(JsonConvert.DeserializeObject(publishMsg.Payload, subscription.Type, _jsonSerializerSettings));
            }
            catch (Exception e)
            {
                // A failing handler or bad payload is logged and skipped, so later queued events
                // are still delivered.
                _logger.LogError(e, "Handling published event failed.");
            }
        }
    }
    

    public IDisposable Subscribe<T>(Action<T> handler)
    {
        // With null event data, the subscribe message carries null EventData and EventDataType.
        return Subscribe(null, handler);
    }

    private async Task SubscribeAsync(Subscription subscription)
    {
        // Returns without sending if the subscription was already sent on this connection, which
        // guards against Subscribe and a reconnect both queuing it. It also returns if the
        // subscription was disposed before this task ran.
        using (await _lock.LockAsync())
        {
            // Subscription has been removed
            if (_subscribedSubscriptions.Contains(subscription) || !_id2Subscriptions.ContainsKey(subscription.SubscriptionId))
                return;

            try
            {
                await _client.SendAsync(SerializeSubscription(subscription), new SubscribeMetadata());
            }
            catch (Exception e) when ( e is ClientDisconnectedException or IOException or ClientIsNotConnectedException )
            {
                //Failed sending subscription, if client is not connected, OnClientConnected will subscribe when connection is up
                return;
            }

            // A subscription is marked as sent only after the write succeeds; after the caught
            // connection errors it stays unmarked, so the next connect retries it.
            _subscribedSubscriptions.Add(subscription);
        }
    }

    private string SerializeSubscription(Subscription subscription)
    {
        // Carries the subscriber interface type, the event type, optional event data with its
        // runtime type, and the id that incoming Publish messages are matched against.
        var subscribe = new Common.Messaging.Subscribe()
        {
            MessagingClientType = _messagingClientType,
            EventType = subscription.Type,
            EventData = subscription.EventData,
            EventDataType = subscription.EventData?.GetType(),
            Uuid = subscription.SubscriptionId
        };
            
        return JsonConvert.SerializeObject(subscribe);
    }
        
    public IDisposable Subscribe<T>(Shared.Models.Messages.Subscribe eventData, Action<T> handler)
    {
        // The GUID string is both the dictionary key and the id that incoming publish messages
        // refer to.
        var subscription = Subscription.Create(handler, Guid.NewGuid().ToString(), eventData);
        subscription.Disposed += OnSubscriptionDisposed;
        using (_lock.Lock())
        {
            _id2Subscriptions.Add(subscription.SubscriptionId, subscription);
        }
        // When offline nothing is sent now; OnClientConnected sends the subscription once the
        // connection comes up.
        if (_client.IsConnected)
        {
            Task.Run(() => SubscribeAsync(subscription));
        }

        // Disposing the returned handle raises Disposed, which triggers removal and an unsubscribe
        // message.
        return subscription;
    }

    private void OnSubscriptionDisposed(object? sender, EventArgs e)
    {
        var subscription = (sender as Subscription)!;
        using (_lock.Lock())
        {
            _id2Subscriptions.Remove(subscription.SubscriptionId);
        }
        // The handler is detached once it has run, so the subscription no longer holds a reference
        // to this proxy.
        subscription.Disposed -= OnSubscriptionDisposed;

        // The unsubscribe is sent in the background, so disposal does not wait on pipe I/O.
        Task.Run(async () => await UnsubscribeSubscriptionAsync(subscription).ConfigureAwait(false));
    }

    private async Task UnsubscribeSubscriptionAsync(Subscription subscription)
    {
        try
        {
            var requestString = JsonConvert.SerializeObject(new Unsubscribe {Id = subscription.SubscriptionId});
            await _client.SendAsync(requestString, new UnsubscribeMetadata());
        }
        catch (Exception e) when (e is ClientIsNotConnectedException or ClientDisconnectedException)
        {
        }
        catch (Exception e)
        {
            // Not-connected and disconnected errors are ignored silently, and any other failure is
            // only logged, so disposal never surfaces an error.
            _logger.LogWarning(e, "Unsubscribing subscription failed.");
        }
    }
}
