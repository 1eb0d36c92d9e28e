namespace DesktopClient.Shared.Models.Messages.Topics.ClientNotificationCreated;

/// <summary>
/// Payload of "client.notification.created". Type selects how the message is shown.
/// </summary>
public class ClientNotificationCreated
{
    public MessageType Type { get; init; }
    public string Title { get; init; }
    public string Text { get; init; }
    public string Submitter { get; init; }
    public string Hostname { get; init; }
    public string Username { get; init; }
}
