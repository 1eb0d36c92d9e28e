using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication.GrantType;

public class LoginInfoGrantType : OAuth2Request
{
    public LoginInfoGrantType(LoginInfo loginInfo, string scope)
    {
        LoginInfo = loginInfo;
        Scope = scope;
    }

    public override string GrantType => "login_info";

    [JsonProperty("login_info")]
    public LoginInfo LoginInfo { get; set; }
}
