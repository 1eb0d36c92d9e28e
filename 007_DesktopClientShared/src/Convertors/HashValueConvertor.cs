/*
 * Reads and writes HashValue as a plain JSON string: writing uses ToString, and reading passes the
 * string to HashValue.Parse.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sellerex.Algorithm;

namespace DesktopClient.Shared.Convertors;

public class HashValueConvertor : JsonCreationConverter<HashValue>
{
    public override bool CanRead => true;
    public override bool CanWrite => true;

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(HashValue);
    }

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        var hashString = serializer.Deserialize<string>(reader);
        // A JSON null comes back as a null HashValue instead of reaching Parse.
        if (hashString == null)
        {
            return null;
        }
        return HashValue.Parse(hashString);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value!.ToString());
    }

    /// <summary>
    /// Both directions go through ReadJson and WriteJson with a string token, so this object-based
    /// hook only throws.
    /// </summary>
    protected override HashValue Create(Type objectType, JObject jObject, JsonSerializer serializer)
    {
        throw new NotSupportedException();
    }
}
