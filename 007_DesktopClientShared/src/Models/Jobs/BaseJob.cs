using System;
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Shared.Models.Jobs;

public abstract class BaseJob
{
    /// <summary>
    /// ServerId and Sender are local-only and never serialized.
    /// </summary>
    [JsonIgnore]
    public int? ServerId { get; set; }

    [JsonProperty("owner")]
    public string UserName { get; set; }
    
    [JsonIgnore]
    public string Sender { get; set; }

    /// <summary>
    /// Computer, name and size must be present when deserializing, or deserialization throws.
    /// </summary>
    [JsonProperty("computer", Required = Required.Always)]
    public string Computer { get; set; }
    
    [JsonProperty("name", Required = Required.Always)]
    public string Name { get; set; }

    [JsonProperty("size", Required = Required.Always)]
    public long Size { get; set; }

    [JsonProperty("jobInfo")]
    public JobInfo JobInfo { get; set; }

    /// <summary>
    /// Uuid, Queue, File and ReleaseOptions use default JSON names.
    /// </summary>
    public string Uuid { get; set; }
    public Queue Queue { get; set; }

    public string File { get; set; }
    public ReleaseOptions ReleaseOptions { get; set; }

}

public class SpoolJob : BaseJob
{
    public JobState State { get; set; }
    /// <summary>
    /// Starts as NotParsed until a parser sets a result.
    /// </summary>
    public ParserResult ParserResult { get; set; } = ParserResult.NotParsed;
    public JobType JobType { get; set; }
    /// <summary>
    /// Local time of object creation, not UTC.
    /// </summary>
    public DateTime Created { get; set; } = DateTime.Now;
    public string UserAccessToken { get; set; } = string.Empty;
}
