namespace DesktopClient.Shared.RestApi.Models.Authentication.GrantType;

public class ClientCredentials : OAuth2Request
{
    public override string GrantType => "client_credentials";
}
