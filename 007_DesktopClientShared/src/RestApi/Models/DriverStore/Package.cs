using Newtonsoft.Json;
using PrinterDriverCore.Models;
using Sellerex.Algorithm;

namespace DesktopClient.Shared.RestApi.Models.DriverStore;

/// <summary>
/// A driver package in the driver store; the JSON key "type" holds the port type.
/// </summary>
public record Package(
    [property: JsonProperty("type")] PortType PortType,
    string Platform,
    HashValue Hash,
    Version Version);
