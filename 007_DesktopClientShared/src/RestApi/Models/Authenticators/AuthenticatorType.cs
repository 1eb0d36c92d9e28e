namespace DesktopClient.Shared.RestApi.Models.Authenticators;

public enum AuthenticatorType
{
    Unknown,
    EntraID,
    IWA
}
