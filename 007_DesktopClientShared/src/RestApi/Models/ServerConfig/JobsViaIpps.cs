/*
 * Wraps one flag in a nested "ipp" object for the server config JSON, which is built as {"ipp":
 * {"authenticationRequired": …}}.
 */
using DesktopClient.Shared.Extensions;
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.ServerConfig
{
    public sealed record JobsViaIpps([property: JsonProperty("authenticationRequired")] bool RequireAuthentication)
    {
    }

    public sealed class JobsIppSetting(bool RequireAuthentication)
    {
        [JsonProperty("ipp")]
        public JobsViaIpps Ipp { get; set; } = new(RequireAuthentication);
    }
}
