/*
 * Persisted private-mode login state: prompt shown, logged-in flag, user name and login method
 * used.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.Services.Authentication;

internal class PrivateProfile
{
    public bool UserAlreadyAskedForLogin { get; set; }
    public bool UserLoggedIn { get; set; }
    public string? UserName { get; set; }
    public LoginMethods? UsedLoginMethod { get; set; }
}
