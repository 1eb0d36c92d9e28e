namespace DesktopClient.Shared.Models;

public interface INotificationAction
{
}
