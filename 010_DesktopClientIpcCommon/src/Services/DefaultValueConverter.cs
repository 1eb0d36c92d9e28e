/*
 * Converts a loosely typed value, such as one read back from JSON, to a requested type. Cheap
 * direct paths are tried first, and a JSON round trip is the fallback. The checks run in a fixed
 * order and the first that succeeds wins, so a value already of the target type is returned as is.
 */
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Ipc.Common.Services;

public static class DefaultValueConverter
{
    public static bool TryConvert(object? origValue, Type destType, out object? destValue, JsonSerializerSettings jsonSerializerSettings)
    {
        ArgumentNullException.ThrowIfNull(destType, nameof(destType));

        var underlyingNullableType = Nullable.GetUnderlyingType(destType);
        // Null converts only to class, interface or Nullable targets. For example, null to int
        // returns false and null to int? returns true; destValue is null either way.
        if (origValue == null)
        {
            destValue = null;
            return destType.IsClass || destType.IsInterface || underlyingNullableType != null;
        }

        // From here on, a Nullable target is handled as its underlying type, so 5 converts to int?
        // through the int rules.
        if (underlyingNullableType != null)
        {
            destType = underlyingNullableType;
        }

        if (destType.IsInstanceOfType(origValue))
        {
            destValue = origValue;
            return true;
        }

        if (destType.IsEnum)
        {
            // Names are matched case-insensitively, e.g. "red" gives the Red member. A failed
            // parse falls through to the numeric attempt below.
            if (origValue is string enumString)
            {
                try
                {
                    destValue = Enum.Parse(destType, enumString, true);
                    return true;
                }
                catch (Exception ex) when (ex is ArgumentNullException || ex is ArgumentException || ex is OverflowException)
                {
                    // ignore
                }
            }

            try
            {
                // Accepts integral values such as 2L. An unsuitable type throws ArgumentException
                // and falls through to the later checks.
                destValue = Enum.ToObject(destType, origValue);
                return true;
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is ArgumentException)
            {
                // ignore
            }
        }

        // Strings are parsed to Guid, TimeSpan or DateTime with invariant culture. An unparsable
        // string falls through to the general conversion.
        if (origValue is string strValue)
        {
            if (destType == typeof(Guid) && Guid.TryParse(strValue, out Guid guid))
            {
                destValue = guid;
                return true;
            }

            if (destType == typeof(TimeSpan) && TimeSpan.TryParse(strValue, CultureInfo.InvariantCulture, out TimeSpan timeSpan))
            {
                destValue = timeSpan;
                return true;
            }

            if (destType == typeof(DateTime) && DateTime.TryParse(strValue, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dateTime))
            {
                destValue = dateTime;
                return true;
            }
        }

        if (origValue is TimeSpan tsValue)
        {
            if (destType == typeof(string))
            {
                // Uses the constant format, e.g. 1 day 2 h 3 min 4 s gives 1.02:03:04, which the
                // TimeSpan parse above reads back.
                destValue = tsValue.ToString("c", CultureInfo.InvariantCulture);
                return true;
            }
        }

        if (origValue is DateTime dtValue)
        {
            if (destType == typeof(string))
            {
                // Uses the round-trip ISO 8601 format, which the DateTime parse above can read.
                destValue = dtValue.ToString("o", CultureInfo.InvariantCulture);
                return true;
            }
        }

        // JSON objects and arrays are materialized with a serializer built from the caller's
        // settings. Errors from this step are not caught here and reach the caller.
        if (origValue is JObject jObject)
        {
            destValue = jObject.ToObject(destType, JsonSerializer.Create(jsonSerializerSettings));
            return true;
        }

        if (origValue is JArray jArray)
        {
            destValue = jArray.ToObject(destType, JsonSerializer.Create(jsonSerializerSettings));
            return true;
        }

        try
        {
            // Handles IConvertible primitives with invariant culture, e.g. a JSON Int64 5 to int,
            // or "12" to double 12.
            destValue = Convert.ChangeType(origValue, destType, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentNullException)
        {
        }

        try
        {
            // Last resort: the value is serialized and then deserialized as the target type. Only
            // a JsonException counts as failure, giving false with destValue null.
            destValue = JsonConvert.DeserializeObject(JsonConvert.SerializeObject(origValue), destType, jsonSerializerSettings);
            return true;
        }
        catch (JsonException)
        {
            destValue = null;
            return false;
        }
    }
}
