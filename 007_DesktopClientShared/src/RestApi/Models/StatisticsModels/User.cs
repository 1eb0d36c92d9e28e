/*
 * Identifies the user in a statistics upload by id or by name.
 */
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels
{
    public class User
    {
        [JsonProperty("fennonoUserId")]
        public int? FennoNoUserId { get; set; }

        [JsonProperty("fennonoUserName")]
        public string FennoNoUserName { get; set; }

        [JsonProperty("driverUserName")]
        public string DriverUserName
        {
            // Always null, so the JSON carries a null driverUserName unless the serializer drops
            // null values.
            get => null;
        }
    }
}
