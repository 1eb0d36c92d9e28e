/*
 * Wraps the Counter mapped from the JSON field prints, created non-null at construction.
 */
namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

using Newtonsoft.Json;

public class Counters
{
    [JsonProperty("prints")]
    public Counter Prints { get; set; } = new();
}
