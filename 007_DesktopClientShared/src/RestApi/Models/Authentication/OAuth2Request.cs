using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.Authentication;

/// <summary>
/// Body of a token request; each grant type adds its own fields.
/// </summary>
public abstract class OAuth2Request
{
    [JsonProperty("grant_type")]
    public abstract string GrantType { get; }

    [JsonProperty("client_id")]
    public string ClientId { get; set; }

    [JsonProperty("client_secret")]
    public string ClientSecret { get; set; }

    [JsonProperty("scope")]
    public string Scope { get; set; }
}
