/*
 * Describes a run of sheets that share one format, media type and duplex flag. SheetInfo groups
 * these entries by format to build its per-format map.
 */
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Linq;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels
{
    public class SheetList
    {
        [JsonProperty("count")] 
        public int Count { get; set; }

        /// <summary>
        /// The format is written as its enum name rather than its number.
        /// </summary>
        [JsonProperty("format")]
        [JsonConverter(typeof(StringEnumConverter))]
        public Format Format { get; set; }

        [JsonProperty("mediaType")]
        public string MediaType { get; set; }

        [JsonProperty("duplex")]
        public bool Duplex { get; set; }
        // True if the sheets is part of a duplex job

        [JsonProperty("back")]
        public ImpressionClassification Back { get; set; }

        [JsonProperty("front")]
        public ImpressionClassification Front { get; set; }

        /// <summary>
        /// Starts as a new Impression, so it is not null unless a caller replaces it.
        /// </summary>
        [JsonProperty("impressions")]
        public Impression Impression { get; set; } = new Impression();

        public override string ToString()
        {
            return $"{nameof(Format)}: {Format}, {nameof(MediaType)}: {MediaType}, {nameof(Duplex)}: {Duplex}";
        }

        /// <summary>
        /// Returns one entry, or nothing when the count is zero or negative. For example, (A4, 5)
        /// gives Count 5 and Duplex false, so SheetsMap counts it as simplex.
        /// </summary>
        public static IEnumerable<SheetList> CreateSheets(Format format, int numberOfSheets)
        {
            if (numberOfSheets > 0)
            {
                return new List<SheetList>()
                {
                    new SheetList()
                    {
                        Format = format,
                        Count = numberOfSheets
                    }
                };
            }

            return Enumerable.Empty<SheetList>();
        }
    }
}
