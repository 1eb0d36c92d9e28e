/*
 * Internal profile store. It records or clears the user and login method, and reports whether
 * someone is logged in, how, and whether login was asked.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.SessionManagment.Private;

internal interface IPrivateProfileStorage
{
    void SetUserAlreadyAskedForLogin();
    void UpdateLoggedUser(string username, LoginMethods loginMethod);
    void ClearProfile();
    bool IsUserLoggedIn();
    bool LoggedWithSilentAuthentication();
    LoginMethods? GetLoginMethod();
    bool UserAlreadyAskedForLogin();
}
