using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication;

/// <summary>
/// Token as returned by the token endpoint. Created is the local time the token was received.
/// </summary>
public class OAuth2Token
{
    [JsonProperty("access_token")]
    public string AccessToken { get; set; }

    [JsonProperty("token_type")]
    public string Type { get; set; }

    [JsonProperty("expires_in")]
    public int ExpiresIn { get; set; }

    [JsonProperty("refresh_token")]
    public string? RefreshToken { get; set; }

    [JsonProperty("scope")]
    public string Scope { get; set; }

    [JsonProperty("created")]
    public DateTime Created { get; set; } = DateTime.Now;

    [JsonIgnore]
    public bool IsValid => !string.IsNullOrEmpty(AccessToken) && DateTime.Now < Created.AddSeconds(ExpiresIn);
}
