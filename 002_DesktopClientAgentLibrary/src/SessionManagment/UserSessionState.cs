/*
 * Session is logged in or out; LoggedIn is the default value zero.
 */
namespace DesktopClient.Agent.Library.SessionManagment;

public enum UserSessionState
{
    LoggedIn,
    LoggedOut
}
