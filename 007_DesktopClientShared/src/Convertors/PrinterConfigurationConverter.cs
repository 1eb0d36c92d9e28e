/*
 * Deserializes printer configuration as PrinterConfigurationMac when running on macOS and as the
 * base PrinterConfiguration on other platforms.
 */
using PrinterDriverCore.MacOs;
using PrinterDriverCore.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.InteropServices;

namespace DesktopClient.Shared.Convertors;

public class PrinterConfigurationConverter: JsonCreationConverter<PrinterConfiguration>
{
    protected override PrinterConfiguration Create(Type objectType, JObject jObject, JsonSerializer serializer)
    {
        // The choice depends on the host platform, not on the JSON, so identical input yields
        // different types on different operating systems.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return jObject.ToObject<PrinterConfigurationMac>(serializer);
        }

        return jObject.ToObject<PrinterConfiguration>(serializer);
    }
}
