using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication.GrantType;

public class RefreshTokenGrantType : OAuth2Request
{
    public override string GrantType => "refresh_token";

    [JsonProperty("refresh_token")]
    public string RefreshToken { get; set; }

    public static RefreshTokenGrantType CreateFromToken(OAuth2Token token)
    {
        return new RefreshTokenGrantType
        {
            RefreshToken = token.RefreshToken,
            Scope = token.Scope
        };
    }
}
