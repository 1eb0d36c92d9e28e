using DesktopClient.Shared.Services;

namespace DesktopClient.Ipc.Client.Messaging;

/// <summary>
/// Subscribes, through the service, to the server messages of the messaging client MessagingClientInterface.
/// </summary>
public interface IServerMessagesProxy<MessagingClientInterface> : IMessagingSubscriber
{
}
