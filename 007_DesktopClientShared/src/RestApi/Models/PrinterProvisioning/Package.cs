/*
 * Immutable record of hash, platform, port type and version; the port type is read and written as
 * the JSON property "type".
 */
using PrinterDriverCore.Models;
using System;
using Sellerex.Algorithm;

namespace DesktopClient.Shared.RestApi.Models.PrinterProvisioning
{
    public record Package(
        HashValue Hash,
        string Platform,
        [Newtonsoft.Json.JsonProperty("type")] PortType PortType,
        Version Version);
}
