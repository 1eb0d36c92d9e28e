/*
 * Persisted private-mode state: whether a login was ever requested, and the last logged-in user
 * and login method.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.SessionManagment.Private
{
    internal class PrivateProfile
    {
        public bool UserAlreadyAskedForLogin { get; set; }
        public bool UserLoggedIn { get; set; } = false;
        public string? UserName { get; set; } = null;
        public LoginMethods? UsedLoginMethod { get; set; } = null;
    }
}
