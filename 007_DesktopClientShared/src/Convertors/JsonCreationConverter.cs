using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Shared.Convertors;

/// <summary>
/// Reads a JSON object into the concrete type that Create picks from its content. While Create
/// runs, this converter steps aside so Create can read the object with the same serializer.
/// </summary>
public abstract class JsonCreationConverter<T> : JsonConverter
{
    [ThreadStatic]
    private static bool _creating;

    protected abstract T Create(Type objectType, JObject jObject, JsonSerializer serializer);

    public override bool CanWrite => false;

    public override bool CanConvert(Type objectType)
    {
        return !_creating && objectType == typeof(T);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (reader.TokenType == JsonToken.Null)
        {
            return null;
        }

        var jObject = JObject.Load(reader);
        _creating = true;
        try
        {
            return Create(objectType, jObject, serializer);
        }
        finally
        {
            _creating = false;
        }
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
