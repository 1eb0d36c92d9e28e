/*
 * Sends notifications built from translation keys or as ready objects. The interactive overloads
 * are awaited and return a boolean, while the plain ones return nothing.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Shared.Services;

public interface INotificationService
{
    Task<bool> SendInteractiveNotification(NotificationWithTranslationsKeys notification);
    Task<bool> SendInteractiveNotification(InteractiveNotification notification);
    void SendNotification(NotificationWithTranslationsKeys notification);
    void SendNotification(Notification notification);
}
