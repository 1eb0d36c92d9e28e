using Newtonsoft.Json;

namespace Sellerex.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// A deep copy made by a JSON round trip.
    /// </summary>
    public static T CloneJson<T>(this T source)
    {
        if (source is null)
        {
            return default!;
        }

        var settings = new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };
        return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source, settings), settings)!;
    }

    public static bool AlmostEqualTo(this double value, double other) => Math.Abs(value - other) < 1e-9;

    public static string StripPrefix(this string value, string prefix) =>
        value.StartsWith(prefix, StringComparison.Ordinal) ? value[prefix.Length..] : value;

    public static CancellationTokenSource CombineWith(this CancellationToken token, CancellationToken other) =>
        CancellationTokenSource.CreateLinkedTokenSource(token, other);

    /// <summary>
    /// Recursively copies the directory's content into the destination, which is created.
    /// </summary>
    public static void CopyTo(this DirectoryInfo source, string destinationDirectory, bool overwrite)
    {
        Directory.CreateDirectory(destinationDirectory);
        foreach (var file in source.EnumerateFiles())
        {
            file.CopyTo(System.IO.Path.Combine(destinationDirectory, file.Name), overwrite);
        }

        foreach (var directory in source.EnumerateDirectories())
        {
            directory.CopyTo(System.IO.Path.Combine(destinationDirectory, directory.Name), overwrite);
        }
    }
}
