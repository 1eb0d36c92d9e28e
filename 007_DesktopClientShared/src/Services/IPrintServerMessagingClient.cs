namespace DesktopClient.Shared.Services;

/// <summary>
/// Topic subscriptions on the print server's messaging socket.
/// </summary>
public interface IPrintServerMessagingClient : IMessagingSubscriber
{
}

/// <summary>
/// Topic subscriptions on the central server's messaging socket.
/// </summary>
public interface ICentralServerMessagingClient : IMessagingSubscriber
{
}
