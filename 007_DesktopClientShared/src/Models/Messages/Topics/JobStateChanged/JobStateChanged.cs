using DesktopClient.Shared.RestApi.Models.Jobs;
using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;

public class JobStateChanged
{
    public int JobId { get; init; }
    public int OwnerId { get; init; }
    public JobState OldState{ get; init; }
    /// <summary>
    /// NewState is read from the JSON key "state". OldState uses the default name mapping.
    /// </summary>
    [JsonProperty("state")]
    public JobState NewState { get; init; }

    public Job Job { get; init; }

}
