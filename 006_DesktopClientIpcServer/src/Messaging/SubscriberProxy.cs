/*
 * Routes messages received by the server to subscribe or unsubscribe handling, and tracks the
 * resulting subscriptions so they can be ended later. Initialize attaches the handlers to the
 * server's message and disconnect events. Each string message is then sent on according to the
 * message type stored in its metadata. Subscriptions are recorded both by id and by client in two
 * dictionaries guarded by one lock. This lets an unsubscribe find its subscription by id, and lets
 * a disconnect dispose every subscription recorded for that client. Dispose detaches the event
 * handlers.
 */
using Autofac;
using DesktopClient.Ipc.Common.Helpers;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Server.NamedPipes;
using Newtonsoft.Json;

namespace DesktopClient.Ipc.Server.Messaging
{
    internal partial class SubscriberProxy : ISubscriberProxy, IDisposable
    {
        private readonly IServer _server;
        private readonly ILifetimeScope _lifeTimeScope;
        private readonly JsonSerializerSettings _jsonSerializerSettings;

        /// <summary>
        /// Store reference to subscription per id.
        /// </summary>
        private readonly Dictionary<string, IDisposable> _id2Subscription = new Dictionary<string, IDisposable>();
        /// <summary>
        /// Store reference to subscriptions per client.
        /// </summary>
        private readonly Dictionary<IClient, List<IDisposable>> _client2Subscriptions = new Dictionary<IClient, List<IDisposable>>();
        /// <summary>
        /// Guards both dictionaries, because server events can arrive for several clients at once.
        /// </summary>
        private readonly object _lock = new object();
        private bool _disposedValue;

        public SubscriberProxy(IServer server, JsonSerializerSettings jsonSerializerSettings, ILifetimeScope lifeTimeScope)
        {
            _server = server;
            _lifeTimeScope = lifeTimeScope;
            _jsonSerializerSettings = jsonSerializerSettings;
        }

        /// <summary>
        /// Call this once before messages are expected; calling it again would attach each handler
        /// a second time, so every event would be handled twice.
        /// </summary>
        public void Initialize()
        {
            _server.MessageReceived += OnMessageReceived;
            _server.ClientDisconnected += OnClientDisconnected;
        }

        /// <summary>
        /// The sender is taken as the disconnecting client. Each subscription recorded for it is
        /// disposed under the lock, and a client with no entry is ignored.
        /// </summary>
        private void OnClientDisconnected(object? sender, Guid e)
        {
            var client = sender as IClient;

            lock (_lock)
            {
                if (!_client2Subscriptions.TryGetValue(client, out var disposables))
                    return;

                foreach (var disposable in disposables)
                    disposable?.Dispose();
            }
        }

        /// <summary>
        /// Only string messages are accepted, and any other message kind throws. Message types
        /// other than subscribe and unsubscribe fall through the switch and are ignored.
        /// </summary>
        private void OnMessageReceived(object? sender, Common.IMessage e)
        {
            var message = e as Common.Streams.StringMessage;

            if (message == null)
                throw new InvalidOperationException();

            var type = MetadataHelper.ExtractMessageType(e.Metadata);
            var client = sender as IClient;

            switch (type)
            {
                case Common.MessageType.Subscribe:
                    OnSubscribeMessage(client, message); break;
                case Common.MessageType.Unbscribe:
                    OnUnsubscribeMessage(client, message.Message); break;
            }
        }

        private void OnUnsubscribeMessage(IClient client, string message)
        {
            // The message body is JSON holding the Id of the subscription to cancel.
            var unsubscribe = JsonConvert.DeserializeObject<Unsubscribe>(message);

            IDisposable subscription;

            lock (_lock)
            {
                // An id with no recorded subscription is ignored.
                if (!_id2Subscription.TryGetValue(unsubscribe.Id, out subscription))
                    return;

                if (_client2Subscriptions.TryGetValue(client, out var subscriptions))
                    subscriptions.Remove(subscription);
            }

            // Disposal runs after the lock is released, so the subscription's own cleanup does not
            // block other handlers waiting on the lock.
            subscription?.Dispose();
        }

        /// <summary>
        /// The flag makes repeated calls do nothing. The server handlers are detached only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _server.MessageReceived -= OnMessageReceived;
                    _server.ClientDisconnected -= OnClientDisconnected;
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
