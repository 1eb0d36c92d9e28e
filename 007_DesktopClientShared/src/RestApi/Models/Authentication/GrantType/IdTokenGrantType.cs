using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication.GrantType;

/// <summary>
/// Exchanges an identity token issued by an outside authenticator for a server token.
/// </summary>
public class IdTokenGrantType : OAuth2Request
{
    public IdTokenGrantType(string idToken, string scope, string authenticatorName)
    {
        IdToken = idToken;
        Scope = scope;
        AuthenticatorName = authenticatorName;
    }

    public override string GrantType => "id_token";

    [JsonProperty("id_token")]
    public string IdToken { get; set; }

    [JsonProperty("authenticator")]
    public string AuthenticatorName { get; set; }
}
