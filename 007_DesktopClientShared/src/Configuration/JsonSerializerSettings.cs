/*
 * Builds Newtonsoft serializer settings from a JsonSettings, taking over only its contract
 * resolver and its converters, copied into a new list.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Linq;

namespace DesktopClient.Shared.Configuration;

public class JsonSerializerSettings : Newtonsoft.Json.JsonSerializerSettings
{
    public JsonSerializerSettings(JsonSettings jsonSettings)
    {
        Converters = jsonSettings.JsonConverters.ToList();
        ContractResolver = jsonSettings.ContractResolver;
    }

}
