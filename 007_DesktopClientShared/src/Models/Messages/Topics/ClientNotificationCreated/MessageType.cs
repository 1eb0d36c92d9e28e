namespace DesktopClient.Shared.Models.Messages.Topics.ClientNotificationCreated;

public enum MessageType
{
    Info,
    Warning,
    Error
}
