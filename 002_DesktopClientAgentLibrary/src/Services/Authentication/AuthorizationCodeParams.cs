/*
 * Carries an authorization code, its redirect URI and the credited login method.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.Services.Authentication
{
    public record AuthorizationCodeParams(string AuthorizationCode, string RedirectUri, LoginMethods LoginMethod);
}
