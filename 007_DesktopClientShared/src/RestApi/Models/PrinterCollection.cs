using Newtonsoft.Json;

namespace DesktopClient.Shared.RestApi.Models;

/// <summary>
/// Collection of <see cref="Printer"/> objects returned from CMP API
/// </summary>
/// <remarks>
/// This class exists since some context requires the <see cref="Printers"/> collection be accompanied by the <see cref="Count"/> property.
/// and <see cref="Newtonsoft.Json"/> broke when using an extension method to <see cref="List{TSource}"/>. No further attempts to find out why.
/// </remarks>
public class PrinterCollection
{
    [JsonProperty("printers")]
    public List<Printer> Printers { get; set; }
    /// <summary>
    /// Not mapped from JSON by name other than "Count", and never derived from Printers, so it can
    /// differ from Printers.Count.
    /// </summary>
    public int Count { get; set; }
}
