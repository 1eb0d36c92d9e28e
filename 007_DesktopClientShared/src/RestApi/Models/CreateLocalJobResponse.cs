/*
 * Carries a user identifier and a job identifier, read from the JSON fields userId and jobId.
 */
namespace DesktopClient.Shared.RestApi.Models;

using Newtonsoft.Json;

public class CreateLocalJobResponse
{
    [JsonProperty("userId")]
    public int UserId { get; set; }

    [JsonProperty("jobId")]
    public int JobId { get; set; }
}
