using System.Text.Json.Serialization;
using Sellerex.Algorithm;

namespace DesktopClient.Shared.RestApi.Models.PrinterProvisioning;
/// <summary>
/// One driver capture for a platform; Hash and Package use Sellerex types, so their JSON shape follows
/// those types' converters.
/// </summary>
public record Capture(
        [property: JsonPropertyName("driverName")] string DriverName,
        [property: JsonPropertyName("hash")] HashValue Hash,
        [property: JsonPropertyName("package")] Package Package,
        [property: JsonPropertyName("platform")] string Platform
    );
