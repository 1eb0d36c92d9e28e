/*
 * Multiplexes topic subscriptions over one IClient connection. Callers subscribe with a typed
 * handler, and requests whose serialized Data match share one server subscription. Each new
 * subscription, and each one lost when the connection drops, waits in a pending list that a single
 * background loop drains by sending Subscribe while connected. The server's Result, matched by
 * RequestId, supplies the SubscriptionId by which later Message frames are routed and deserialized
 * to the handler's type. When the last handler of a subscription is released, it disposes itself,
 * the client drops it and sends Unsubscribe.
 */
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Service.Messaging.Client;

/// <summary>
/// One instance serves both messaging interfaces, and every access to the two lists and the flag
/// goes through _lock.
/// </summary>
internal class MessagingClient : IPrintServerMessagingClient, ICentralServerMessagingClient
{
    private readonly object _lock = new();
    /// <summary>
    /// Entries already sent to the server, including those still waiting for their Result.
    /// </summary>
    private readonly List<SubscriptionInfo> _subscriptions = new();
    /// <summary>
    /// Entries still to be sent, in send order; the drain loop always takes index 0.
    /// </summary>
    private readonly List<SubscriptionInfo> _pendingSubscriptions = new();
    private readonly ILogger _logger;
    private readonly IClient _client;
    private readonly JsonSerializerSettings _jsonSerializerSettings;
    /// <summary>
    /// Set while the drain loop runs, so triggers from Subscribe and reconnects overlap into a
    /// single loop.
    /// </summary>
    private bool _processingPendingSubscription;

    public MessagingClient(ILogger<MessagingClient> logger, IClient client, JsonSerializerSettings jsonSerializerSettings)
    {
        _logger = logger;
        _client = client;
        _jsonSerializerSettings = jsonSerializerSettings;

        // A connect replays pending subscriptions, a disconnect moves sent ones back to pending,
        // and incoming frames are dispatched by opcode.
        _client.ClientConnected += OnClientConnected;
        _client.ClientDisconnected += OnClientDisconnected;
        _client.MessageReceived += OnMessageReceived;
    }

    private void OnMessageReceived(object sender, IMessage message)
    {
        // Opcodes other than these three are ignored.
        switch(message.OpCode)
        {
            case OpCode.Message:
                OnMessageReceived(message as Message);
                break;
            case OpCode.Result:
                OnResultReceived(message as Result<object>);
                break;
            case OpCode.Error:
            {
                _logger.LogError("Subscribing message failed | Error={Message}", (message as Error).Data.Message);
                break;
            }
        }
    }

    private void OnMessageReceived(Message? message)
    {
        // Data arrives untyped, so it is round-tripped through JObject to read SubscriptionId,
        // Topic and Params.
        MessageData data = JObject.FromObject(message.Data).ToObject<MessageData>();
        SubscriptionInfo subscription;
        string serializedPayload;
        lock (_lock)
        {
            subscription = _subscriptions.Find(x => x.SubscriptionId == data.SubscriptionId);
            // Params are serialized once, and the same JSON serves both the log line and the typed
            // deserialization below.
            serializedPayload = JsonConvert.SerializeObject(data.Params);
            if(subscription is null)
            {
                _logger.LogDebug("Message received for an unknown subscription. | Topic={Topic} | Payload={Payload}", data.Topic, serializedPayload);
                // A message for an id that no entry holds means the server still keeps a
                // subscription this client no longer tracks, so an Unsubscribe is sent for it.
                Unsubscribe(new SubscriptionInfo
                {
                    SubscriptionId = message.SubscriptionId,
                    Subscribe = new Subscribe(data.Topic)
                });
                return;
            }
        }
        _logger.LogDebug("Message received. | Topic={Topic} | Payload={Payload}", data.Topic, serializedPayload);
        // Deserialized to the T given at Subscribe; handlers then run outside the lock.
        var payload = JsonConvert.DeserializeObject(serializedPayload, subscription.Type, _jsonSerializerSettings);
        subscription.InvokeHandlers(payload);
    }

    private void OnResultReceived(Result<object>? message)
    {
        // A Result without a RequestId cannot be matched to a subscribe request and is dropped.
        if(message.RequestId is null)
        {
            return;
        }
        lock(_lock)
        {
            // Only sent entries are searched, because an entry moves to _subscriptions before its
            // request goes out.
            var subscription = _subscriptions.Find(x => x.Subscribe.RequestId == message.RequestId);
            if(subscription is null)
            {
                return;
            }
            // The result data is the server-assigned id that later Message frames carry.
            subscription.SubscriptionId = Convert.ToInt32(message.Data);
        }
    }

    private void OnClientDisconnected(object? sender, EventArgs e)
    {
        lock(_lock)
        {
            //Subscriptions have been lost, add them to pending ones
            foreach(var subscription in _subscriptions)
            {
                // Appended after any unsent entries, so they are re-sent once the next connection
                // triggers the loop.
                _pendingSubscriptions.Add(subscription);
            }
            _subscriptions.Clear();
        }
    }

    private void OnClientConnected(object? sender, EventArgs e)
    {
        // Runs on the thread pool so the connection event is not held up by the sends.
        Task.Run(SubscribePendingSubscriptions);
    }

    public IDisposable Subscribe<T>(Subscribe eventData, Action<T> handler)
    {
        SubscriptionInfo subscription;
        IDisposable disposeHandler;
        lock(_lock)
        {
            // A request matching an existing or pending one only gets another handler, and no new
            // server request is made.
            if(TryToGetSameSubscription(eventData, out subscription))
            {
                return subscription.AddHandler(handler);
            }
            subscription = SubscriptionInfo.Create<T>(eventData);
            subscription.Subscribe.RequestId = Guid.NewGuid().ToString(); //Unique key for match sbscribe with Result
            disposeHandler = subscription.AddHandler(handler);
            _pendingSubscriptions.Add(subscription);
        }
        // Raised when the last handler is released.
        subscription.Disposed += OnDisposingSubscription;
        Task.Run(SubscribePendingSubscriptions);
        // Disposing this removes the handler, and removing the last one unsubscribes.
        return disposeHandler;
    }

    /// <summary>
    /// Checks sent entries first, then pending ones; the caller must hold _lock.
    /// </summary>
    private bool TryToGetSameSubscription(Subscribe eventData, out SubscriptionInfo subscription)
    {
        var eventHashCode = CalcSubscribeHash(eventData);
        subscription = _subscriptions.Find(e => CalcSubscribeHash(e.Subscribe) == eventHashCode);
        if(subscription is not null)
        {
            return true;
        }
        subscription = _pendingSubscriptions.Find(o => CalcSubscribeHash(o.Subscribe) == eventHashCode);
        return subscription is not null ? true : false;
    }

    private static int CalcSubscribeHash(Subscribe eventData)
    {
        // Only Data is hashed, so two Subscribe objects with equal Topic and Filters count as the
        // same even though their RequestIds differ.
        return HashCode.Combine(JsonConvert.SerializeObject(eventData.Data));
    }

    private async Task SubscribePendingSubscriptions()
    {
        // A second call returns at once, and the running loop picks up the entry that call added.
        lock(_lock)
        {
            if(_processingPendingSubscription)
            {
                return;
            }
            _processingPendingSubscription = true;
        }
        while(true)
        {
            SubscriptionInfo? subscriptionInfo;
            lock(_lock)
            {
                subscriptionInfo = _pendingSubscriptions.FirstOrDefault();
                // Stops when disconnected or when the list is empty, clearing the flag under the
                // same lock so a later trigger can start a new loop.
                if(!_client.IsConnected || subscriptionInfo is null)
                {
                    _processingPendingSubscription = false;
                    break;
                }
                // Moved before sending so the Result matching its RequestId can find it.
                _pendingSubscriptions.RemoveAt(0);
                _subscriptions.Add(subscriptionInfo);
            }

            var subscribeData = subscriptionInfo.Subscribe.Data;
            try
            {
                await _client.SendAsync(subscriptionInfo.Subscribe);
                _logger.LogDebug("Topic subscribed. | Topic={Topic} | Filters={Filters} | Reference={Reference}",
                    subscribeData.Topic,
                    JsonConvert.SerializeObject(subscribeData.Filters),
                    _client.Reference);
            }
            catch(Exception e)
            {
                _logger.LogWarning("Subscribing topic failed. | Error={Message} | Topic={Topic} | Reference={Reference}",
                    e.Message,
                    subscribeData.Topic,
                    _client.Reference);
                lock(_lock)
                {
                    // A failed send puts the entry back at the end of pending, so it is tried
                    // again in this loop while the client stays connected.
                    _pendingSubscriptions.Add(subscriptionInfo);
                    _subscriptions.Remove(subscriptionInfo);
                }
            }
        }
    }
    private void OnDisposingSubscription(object? sender, EventArgs eventArgs)
    {
        // The sender is the SubscriptionInfo that raised Disposed.
        var subscriptionInfo = sender as SubscriptionInfo;
        lock(_lock)
        {
            _subscriptions.Remove(subscriptionInfo);
            _pendingSubscriptions.Remove(subscriptionInfo);
        }
        // Detached so this entry cannot trigger a second removal.
        subscriptionInfo.Disposed -= OnDisposingSubscription;
        // Unsubscribe runs on the thread pool so the disposing caller is not blocked by the send.
        Task.Run(async () => await Unsubscribe(subscriptionInfo));
    }

    private async Task Unsubscribe(SubscriptionInfo subscriptionInfo)
    {
        // Uses the server-assigned id; an entry that never received its Result still holds the int
        // default of 0.
        var unsubscribe = new Unsubscribe(subscriptionInfo.SubscriptionId);
        try
        {
            //Call server to unsubscribe the filter
            if(_client.IsConnected)
            {
                await _client.SendAsync(unsubscribe);
                _logger.LogDebug("Topic unsubscribed. | Topic={Topic} | Filters={Filters} | Reference={Reference}",
                    subscriptionInfo.Subscribe.Data.Topic,
                    JsonConvert.SerializeObject(subscriptionInfo.Subscribe.Data.Filters),
                    _client.Reference);
            }
        }
        catch(Exception e)
        {
            // Failures are only logged and are not retried.
            _logger.LogDebug("Unsubscribing message failed. | Reference={Reference} | Error={Message}",
                _client.Reference,
                e.Message);
        }
    }
}

/// <summary>
/// Holds one server subscription's request, its payload type and the handlers sharing it; releasing
/// the last handler disposes the entry and raises Disposed.
/// </summary>
internal class SubscriptionInfo : IDisposable
{
    private readonly object _lock = new();
    private bool disposedValue;
    /// <summary>
    /// Assigned only in Create, so instances must be built through Create.
    /// </summary>
    private List<Action<object>> _messageHandlers;

    public event EventHandler? Disposed;

    public int SubscriptionId { get; set; }

    public Subscribe Subscribe { get; init; }

    public Type Type { get; init; }

    public static SubscriptionInfo Create<T>(Subscribe subscribe)
    {
        return new SubscriptionInfo
        {
            Subscribe = subscribe,
            Type = typeof(T),
            _messageHandlers = new List<Action<object>>()
        };
    }

    public IDisposable AddHandler<T>(Action<T> messageHandler)
    {
        lock(_lock)
        {
            // Wraps the typed handler so all handlers fit one list and receive the payload cast
            // back to T.
            var action = new Action<object>(o => messageHandler((T)o));
            _messageHandlers.Add(action);
            // Disposal removes this exact wrapper, so the same handler added twice needs two
            // disposals.
            return new Nito.Disposables.AnonymousDisposable(() => RemoveHandler(action));
        }
    }

    private void RemoveHandler(Action<object> messageHandler)
    {
        bool lastHandler;
        lock(_lock)
        {
            _messageHandlers.Remove(messageHandler);
            // The count is read under the lock, but Dispose runs outside it.
            lastHandler = _messageHandlers.Count == 0;
        }
        if(lastHandler)
        {
            Dispose();
        }
    }

    public void InvokeHandlers(object payload)
    {
        List<Action<object>> handlers;
        lock(_lock)
        {
            // Handlers run on a copy taken under the lock, so adding or releasing a handler
            // during invocation does not change this call.
            handlers = _messageHandlers.ToList();
        }
        handlers.ForEach(handler =>
        {
            handler.Invoke(payload);
        });
    }
    /// <summary>
    /// disposedValue makes Disposed fire at most once, even if Dispose is called again.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if(!disposedValue)
        {
            if(disposing)
            {
                Disposed?.Invoke(this, EventArgs.Empty);
            }

            disposedValue = true;
        }
    }
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
