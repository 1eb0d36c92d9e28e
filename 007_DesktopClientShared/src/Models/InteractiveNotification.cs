/*
 * A Notification with yes and cancel button labels; all other values pass to the base, but the
 * timeout defaults to 60 seconds instead of 5.
 */
namespace DesktopClient.Shared.Models
{
	public record InteractiveNotification(string Title, string Body, string YesButtonText, string CancelButtonText, string[] TitleParam = null, string[] BodyParam = null, int TimeoutSec = 60, INotificationAction NotificationAction = null) : Notification(Title, Body, TitleParam, BodyParam, TimeoutSec, NotificationAction);
}
