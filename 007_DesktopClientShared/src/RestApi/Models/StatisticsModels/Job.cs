/*
 * Holds one print job inside a statistics upload, mapping each field to its camel-case JSON name.
 */
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;
using System;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels
{
    public class Job
    {
        [JsonProperty("type")]
        public string Type { get; set; }

        /// <summary>
        /// Id is internal, but Newtonsoft still writes it as "id" because it carries a JsonProperty
        /// attribute.
        /// </summary>
        [JsonProperty("id")]
        internal Guid Id { get; set; }

        [JsonProperty("fennonoId")]
        public int? FennoNoId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("startDate")]
        public DateTime StartDate { get; set; }

        [JsonProperty("endDate")]
        public DateTime EndDate { get; set; }

        [JsonProperty("client")]
        public string Client { get; set; }

        [JsonProperty("size")]
        public long? Size { get; set; }

        [JsonProperty("options")]
        public ReleaseOptions ReleaseOptions { get; set; }

        [JsonProperty("projectId")]
        public int? ProjectId { get; set; }

        [JsonProperty("counters")]
        public Counters Counters { get; set; }

        [JsonProperty("account")]
        public Account Account { get; set; }

        /// <summary>
        /// Nullable, so a job that was not rejected has no reason set.
        /// </summary>
        [JsonProperty("reasonForRejection")]
        public RejectReason? ReasonForRejection { get; set; }
    }
}
