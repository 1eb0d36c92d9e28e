/*
 * Holds a registered client's name, id, secret, scope and server version under snake_case JSON
 * keys, and turns the id, secret and scope into a client-credentials token request.
 */
using DesktopClient.Shared.RestApi.Models.Authentication;
using DesktopClient.Shared.RestApi.Models.Authentication.GrantType;
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi
{
    public class ClientInfo
    {
        [JsonProperty("client_name")]
        public string ClientName { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("server_version")]
        public string ServerVersion { get; set; }


        public OAuth2Request ToOAuth2Request()
        {
            // Only id, secret and scope go into the request; the client name and server version
            // are not sent.
            return new ClientCredentials
            {
                ClientId = ClientId,
                ClientSecret = ClientSecret,
                Scope = Scope,
            };
        }
    }
}
