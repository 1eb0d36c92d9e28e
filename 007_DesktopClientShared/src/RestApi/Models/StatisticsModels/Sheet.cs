/*
 * Holds sheet totals for one paper format, split into simplex and duplex counts.
 */
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels
{
    public class Sheet
    {
        /// <summary>
        /// Kept out of the JSON because the format is already the key of SheetInfo.SheetsMap.
        /// </summary>
        [JsonIgnore]
        public Format Format { get; set; }

        [JsonProperty("count")]
        public int Count { get; set; }

        [JsonProperty("simplex")]
        public int SimplexCount { get; set; }

        [JsonProperty("duplex")]
        public int DuplexCount { get; set; }
    }
}
