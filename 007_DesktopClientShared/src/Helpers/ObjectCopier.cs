/*
 * Deep-copies an object by a JSON round trip; null input returns default.
 */
using Newtonsoft.Json;

namespace DesktopClient.Shared.Helpers;

public static class ObjectCopier
{
	public static T CloneJson<T>(this T source)
	{
		if (ReferenceEquals(source, null))
			return default(T);

		// Replace keeps collections filled by a constructor from gaining duplicate items.
		var deserializeSettings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

		return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source), deserializeSettings);
	}
}
