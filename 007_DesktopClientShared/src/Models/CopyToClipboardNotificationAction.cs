/*
 * Notification action that carries the text to place on the clipboard.
 */
namespace DesktopClient.Shared.Models
{
	public record CopyToClipboardNotificationAction(string TextToBeCopied) : INotificationAction;
}
