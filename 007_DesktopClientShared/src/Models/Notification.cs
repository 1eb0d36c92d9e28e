/*
 * Notification content with an optional action; Timeout is built once from TimeoutSec, five
 * seconds by default.
 */
using System;

namespace DesktopClient.Shared.Models;

public record Notification(string Title, string Body, string[] TitleParam = null, string[] BodyParam = null, int TimeoutSec = 5, INotificationAction NotificationAction = null)
{

	public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(TimeoutSec);
    
}
