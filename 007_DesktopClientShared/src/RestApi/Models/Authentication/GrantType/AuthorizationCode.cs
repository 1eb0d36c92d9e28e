using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication.GrantType;

public class AuthorizationCode : OAuth2Request
{
    public AuthorizationCode(string code, string redirectUri, string scope)
    {
        Code = code;
        RedirectUri = redirectUri;
        Scope = scope;
    }

    public override string GrantType => "authorization_code";

    [JsonProperty("code")]
    public string Code { get; set; }

    [JsonProperty("redirect_uri")]
    public string RedirectUri { get; set; }
}
