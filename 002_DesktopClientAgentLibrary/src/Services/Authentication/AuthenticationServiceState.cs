/*
 * The two states a login service can report: logged in or logged out.
 */
namespace DesktopClient.Agent.Library.Services.Authentication
{
    public enum AuthenticationServiceState
    {
        LoggedIn,
        LoggedOut
    }
}
