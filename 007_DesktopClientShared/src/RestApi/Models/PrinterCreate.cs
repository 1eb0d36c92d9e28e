/*
 * Request record for creating a printer: only Name is required, and every other field defaults to
 * null or Type.Local.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DesktopClient.Shared.RestApi.Models;

public record PrinterCreate(
    string Name,
    string? IpAddress = null,
    string? Notes = null,
    [property: JsonConverter(typeof(StringEnumConverter))]
    Type Type = Type.Local,
    string? EnforcedModel = null,
    int? ConfigurationId = null);
