/*
 * Request body naming a client, its software id and version, and a scope, written to JSON under
 * snake_case keys.
 */
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi
{
    public class ClientsRequest
    {
        [JsonProperty("client_name")]
        public string ClientName { get; set; }

        [JsonProperty("software_id")]
        public string SoftwareId { get; set; }

        [JsonProperty("software_version")]
        public string SoftwareVersion { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }
    }
}
