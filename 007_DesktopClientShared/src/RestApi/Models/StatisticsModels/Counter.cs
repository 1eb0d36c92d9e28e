/*
 * Groups impression and sheet statistics, both created non-null at construction; ToString prints
 * each one through its own ToString.
 */
namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

using Newtonsoft.Json;

public class Counter
{
    [JsonProperty("impressionInfo")]
    public ImpressionInfo ImpressionInfo { get; set; } = new();

    [JsonProperty("sheetInfo")]
    public SheetInfo SheetInfo { get; set; } = new();

    public override string ToString() => $"{nameof(this.ImpressionInfo)}: {this.ImpressionInfo}, {nameof(this.SheetInfo)}: {this.SheetInfo}";
}
