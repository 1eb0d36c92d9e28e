/*
 * Turns a job's JobInfo into the release options sent with statistics. Color and duplex are flags
 * derived from counts.
 */
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels
{
    public class ReleaseOptions
    {
        public ReleaseOptions(JobInfo jobInfo)
        {
            // Any color count above zero marks the job as color. For example, 3 gives true and 0
            // gives false.
            Color = jobInfo.ColorCount > 0 ? true : false;

            Copies = jobInfo.Copies;
            // Stapling and Punching are never set here, so they stay null.
            Duplex = jobInfo.Duplex > 0 ? true : false;
            TonerSaving = jobInfo.EcoMode;
        }

        [JsonProperty("copies")]
        public int? Copies { get; set; }

        [JsonProperty("color")]
        public bool? Color { get; set; }

        [JsonProperty("duplex")]
        public bool? Duplex { get; set; }

        [JsonProperty("stapling")]
        public bool? Stapling { get; set; }

        [JsonProperty("punching")]
        public bool? Punching { get; set; }

        [JsonProperty("tonerSaving")]
        public bool? TonerSaving { get; set; }
    }
}
