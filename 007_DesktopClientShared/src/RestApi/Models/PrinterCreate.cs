using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DesktopClient.Shared.RestApi.Models;

/// <summary>
/// Type is sent as its enum name, so renaming members changes requests.
/// </summary>
public record PrinterCreate(
    string Name,
    string IpAddress,
    string? Notes,
    [property: JsonConverter(typeof(StringEnumConverter))]
    Type Type,
    string? EnforcedModel,
    int? ConfigurationId);
