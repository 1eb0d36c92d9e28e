/*
 * Popup severities numbered 1 to 4, so default value 0 matches none.
 */
namespace DesktopClient.Agent.Library.PopupMessage;

public enum PopupMessageType
{
    Info = 1,
    Warning = 2,
    Error = 3,
    Notice = 4
}
