using DesktopClient.Shared.Convertors;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Shared.RestApi.Converters;

/// <summary>
/// Reads a script field as the class that matches its "type"; an unknown type reads as Field.
/// </summary>
public class FieldConverter : JsonCreationConverter<Field>
{
    protected override Field Create(Type objectType, JObject jObject, JsonSerializer serializer)
    {
        FieldType? type = null;
        try
        {
            type = jObject["type"]?.ToObject<FieldType>();
        }
        catch (JsonException)
        {
        }

        return (type switch
        {
            FieldType.Textbox => jObject.ToObject<TextField>(serializer),
            FieldType.Dropdown or FieldType.Radio => jObject.ToObject<ListField>(serializer),
            FieldType.Multiselect => jObject.ToObject<MultiSelectField>(serializer),
            FieldType.Button or FieldType.ButtonLink => jObject.ToObject<ButtonField>(serializer),
            FieldType.DropdownItem => jObject.ToObject<ListFieldItem>(serializer),
            _ => jObject.ToObject<Field>(serializer)
        })!;
    }
}
