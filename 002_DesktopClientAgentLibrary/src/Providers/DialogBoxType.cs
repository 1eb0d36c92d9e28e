/*
 * Dialog severities numbered 1 to 4, matching PopupMessageType value for value.
 */
namespace DesktopClient.Agent.Library.Providers;

public enum DialogBoxType
{
    Info = 1,
    Warning = 2,
    Error = 3,
    Notice = 4
}
