/*
 * Four integer counts, mono, color, single and blank, each bound to the same-named lowercase JSON
 * field and zero by default.
 */
namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

using Newtonsoft.Json;

public class Impression
{
    [JsonProperty("mono")]
    public int Mono { get; set; }

    [JsonProperty("color")]
    public int Color { get; set; }

    [JsonProperty("single")]
    public int Single { get; set; }

    [JsonProperty("blank")]
    public int Blank { get; set; }
}
