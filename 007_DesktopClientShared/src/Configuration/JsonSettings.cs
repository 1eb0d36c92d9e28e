/*
 * Bundles a contract resolver and a set of converters and prepares one shared JsonSerializer
 * configured with both, so callers can serialize with it directly.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;

namespace DesktopClient.Shared.Configuration;

public class JsonSettings
{
    public JsonSerializer JsonSerializer { get; init; } = new JsonSerializer();
    public IContractResolver ContractResolver { get; set; }

    public IEnumerable<JsonConverter> JsonConverters { get; init; }

    public JsonSettings(IContractResolver contractResolver, IEnumerable<JsonConverter> convertors)
    {
        ContractResolver = contractResolver;
        JsonConverters = convertors;
        JsonSerializer.ContractResolver = contractResolver;
        // Replace makes deserialization create new objects and collections instead of filling
        // existing instances in place.
        JsonSerializer.ObjectCreationHandling = ObjectCreationHandling.Replace;

        foreach (var convertor in convertors)
        {
            JsonSerializer.Converters.Add(convertor);
        }
    }
}
