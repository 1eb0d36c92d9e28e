using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication;

/// <summary>
/// Credentials for the login_info grant: a card number, or a user name with a password or PIN.
/// </summary>
public class LoginInfo
{
    [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
    public string? Type { get; set; }

    [JsonProperty("card", NullValueHandling = NullValueHandling.Ignore)]
    public string? Card { get; set; }

    [JsonProperty("pin", NullValueHandling = NullValueHandling.Ignore)]
    public string? Pin { get; set; }

    [JsonProperty("user", NullValueHandling = NullValueHandling.Ignore)]
    public string? User { get; set; }

    [JsonProperty("pwd", NullValueHandling = NullValueHandling.Ignore)]
    public string? Password { get; set; }
}
