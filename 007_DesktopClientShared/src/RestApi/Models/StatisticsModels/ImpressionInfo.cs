/*
 * Holds A4 impression totals by kind plus a coverage table, each mapped to a camel-case JSON
 * field.
 */
namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

public class ImpressionInfo
{
    [JsonProperty("a4Total")]
    public int A4Total { get; set; }

    [JsonProperty("a4Mono")]
    public int A4Mono { get; set; }

    [JsonProperty("a4Single")]
    public int A4Single { get; set; }

    [JsonProperty("a4Color")]
    public int A4Color { get; set; }

    [JsonProperty("a4Blank")]
    public int A4Blank { get; set; }

    /// <summary>
    /// Coverage starts with keys 1, 2 and 3 all at zero; with Newtonsoft's default settings the
    /// existing dictionary is filled rather than replaced, so these keys remain when the JSON omits
    /// them.
    /// </summary>
    [JsonProperty("coverage")]
    public Dictionary<int, int> Coverage { get; set; } = new() { { 1, 0 }, { 2, 0 }, { 3, 0 } };

    /// <summary>
    /// Coverage prints as {key:value} pairs joined by commas, e.g. {1:0},{2:0},{3:0} for the
    /// defaults.
    /// </summary>
    public override string ToString() => $"{nameof(this.A4Total)}: {this.A4Total}, {nameof(this.A4Mono)}: {this.A4Mono}, {nameof(this.A4Single)}: {this.A4Single}, {nameof(this.A4Color)}: {this.A4Color}, {nameof(this.A4Blank)}: {this.A4Blank}," +
                                                     $" {nameof(this.Coverage)}: {string.Join(",", this.Coverage.Select(pair => $"{{{pair.Key}:{pair.Value}}}").ToArray())}";
}
