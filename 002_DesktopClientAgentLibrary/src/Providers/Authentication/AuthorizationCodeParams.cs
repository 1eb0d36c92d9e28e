/*
 * Immutable record that bundles an authorization code with its redirect URI and login method.
 */
namespace DesktopClient.Agent.Library.Providers.Authentication;

using DesktopClient.Shared.Models;

public record AuthorizationCodeParams(string AuthorizationCode, string RedirectUri, LoginMethods LoginMethod);
