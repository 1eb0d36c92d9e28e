namespace DesktopClient.Shared.RestApi.Models.Authenticators;

/// <summary>
/// A sign-in method the server offers; AuthenticatorConverter picks the class by Type.
/// </summary>
public record Authenticator(string Name, bool OAuthEnabled, AuthenticatorType Type = AuthenticatorType.Unknown);

public record WindowsIntegratedAuthenticator(string Name, bool OAuthEnabled)
    : Authenticator(Name, OAuthEnabled, AuthenticatorType.IWA);

public record EntraIdAuthenticator(string Name, bool OAuthEnabled, EntraIdConnection Connection)
    : Authenticator(Name, OAuthEnabled, AuthenticatorType.EntraID);

public record EntraIdConnection(string TenantId, string ClientId);

public record AuthenticatorsCollections(List<Authenticator> Authenticators, int Count);
