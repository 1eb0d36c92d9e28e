using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication;

/// <summary>
/// Credentials for the login_info grant: a card number.
/// </summary>
public class LoginInfo
{
    [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
    public string? Card { get; set; }
}
