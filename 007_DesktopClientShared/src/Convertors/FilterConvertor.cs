/*
 * Chooses the filter class from the op property: "=" yields EqualFilter and "iequals" yields
 * IEqualFilter.
 */
using DesktopClient.Shared.Models.Messages.Filters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Shared.Convertors;

public class FilterConvertor: JsonCreationConverter<IFilter>
{
    protected override IFilter Create(Type objectType, JObject jObject, JsonSerializer serializer)
    {
        switch ((string)jObject.Property("op"))
        {
            case "=":
                return jObject.ToObject<EqualFilter>(serializer);
            case "iequals":
                return jObject.ToObject<IEqualFilter>(serializer);
            // Any other op value throws ArgumentException, so a new filter type needs its own case
            // here.
            default:
                throw new ArgumentException("operation");
        }
    }
}
