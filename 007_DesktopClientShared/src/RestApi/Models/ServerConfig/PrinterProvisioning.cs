/*
 * Server config section carrying a single flag, read from the compatibilityMode key.
 */
using System.Text.Json.Serialization;

namespace DesktopClient.Shared.RestApi.Models.ServerConfig;
public record PrinterProvisioning(
    [property: JsonPropertyName("compatibilityMode")] bool CompatibilityMode
);
