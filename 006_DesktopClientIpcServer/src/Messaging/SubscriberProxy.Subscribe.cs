using System.Reflection;
using Autofac;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Ipc.Common.Streams;
using DesktopClient.Ipc.Server.NamedPipes;
using DesktopClient.Shared.Services;
using Newtonsoft.Json;

namespace DesktopClient.Ipc.Server.Messaging
{
    internal partial class SubscriberProxy
    {
        private static readonly MethodInfo _subscribeMethod =
            typeof(SubscriberProxy).GetMethod(nameof(Subscribe), BindingFlags.NonPublic | BindingFlags.Instance)!;

        /// <summary>
        /// Subscribes on the messaging client the agent named; every event is sent back to that client
        /// as a publish message carrying the subscription id.
        /// </summary>
        private void OnSubscribeMessage(IClient client, StringMessage message)
        {
            var subscribe = JsonConvert.DeserializeObject<Subscribe>(message.Message)!;

            object? eventData = null;
            if (subscribe.EventData != null &&
                !DefaultValueConverter.TryConvert(subscribe.EventData, subscribe.EventDataType, out eventData, _jsonSerializerSettings))
            {
                throw new InvalidCastException();
            }

            var messagingClient = _lifeTimeScope.Resolve(subscribe.MessagingClientType!);
            var subscription = (IDisposable)_subscribeMethod.MakeGenericMethod(subscribe.EventType)
                .Invoke(this, [messagingClient, client, subscribe.Uuid, eventData])!;

            lock (_lock)
            {
                _id2Subscription[subscribe.Uuid] = subscription;

                if (!_client2Subscriptions.TryGetValue(client, out var subscriptions))
                {
                    subscriptions = [];
                    _client2Subscriptions.Add(client, subscriptions);
                }

                subscriptions.Add(subscription);
            }
        }

        private IDisposable Subscribe<T>(object messagingClient, IClient client, string subscriptionId, object? eventData)
        {
            Action<T> handler = message => _server.SendAsync(
                    client.Guid,
                    JsonConvert.SerializeObject(new Publish
                    {
                        SubscriptionId = subscriptionId,
                        Payload = JsonConvert.SerializeObject(message, _jsonSerializerSettings)
                    }),
                    new PublishMetadata())
                .GetAwaiter().GetResult();

            return eventData == null
                ? ((ILocalSubscriber)messagingClient).Subscribe(handler)
                : ((IMessagingSubscriber)messagingClient).Subscribe((Shared.Models.Messages.Subscribe)eventData, handler);
        }
    }
}
