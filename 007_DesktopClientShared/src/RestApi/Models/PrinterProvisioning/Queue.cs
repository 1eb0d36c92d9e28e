/*
 * Print queue record read from JSON, holding its numeric id, online flag, name and the Printer
 * entries listed under it.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace DesktopClient.Shared.RestApi.Models.PrinterProvisioning;
public record Queue(
       [property: JsonPropertyName("id")] int Id,
       [property: JsonPropertyName("isOnline")] bool IsOnline,
       [property: JsonPropertyName("name")] string Name,
       [property: JsonPropertyName("printers")] List<Printer> Printers
   );
