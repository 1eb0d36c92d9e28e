/*
 * Printer entry read from JSON, pairing a printer name and driver set name with its list of
 * Capture records.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DesktopClient.Shared.RestApi.Models.PrinterProvisioning;
public record Printer(
        [property: JsonPropertyName("name")] string Name,
        [property: JsonPropertyName("driverSetName")] string DriverSetName,
        [property: JsonPropertyName("captures")] List<Capture> Captures
    );
