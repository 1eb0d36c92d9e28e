/*
 * Carries an authorization code together with its redirect URI.
 */
namespace DesktopClient.Agent.Library.Providers;

public record IwaResult(string AuthorizationCode, string RedirectUri);
