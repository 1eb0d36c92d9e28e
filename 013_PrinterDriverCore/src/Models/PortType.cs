/*
 * Printer connection protocols, serialized to JSON by name rather than by number.
 */
using Newtonsoft.Json;

namespace PrinterDriverCore.Models;

[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
public enum PortType
{
	Lpr,
	Raw,
	Ipp,
	Unknown
}
