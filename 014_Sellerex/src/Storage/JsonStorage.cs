using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sellerex.Storage.SecureStorage;

namespace Sellerex.Storage;

/// <summary>
/// A JSON document in one file. A scope such as "FallbackPrinting:Printers" is a path of nested
/// objects, so the file can also be read as configuration.
/// </summary>
public class JsonStorage
{
    private readonly Func<string> _filePath;
    private readonly object _lock = new();

    public JsonStorage(IStorageFileProvider fileProvider, ILogger<JsonStorage> logger)
        : this(fileProvider.GetFilePath, logger)
    {
    }

    protected JsonStorage(Func<string> filePath, ILogger logger)
    {
        _filePath = filePath;
        Logger = logger;
    }

    protected ILogger Logger { get; }

    /// <summary>
    /// The value stored under the scope, or null when there is none.
    /// </summary>
    public JToken? Get(string scope)
    {
        lock (_lock)
        {
            return Load().SelectToken(ToPath(scope))?.DeepClone();
        }
    }

    public void Set(string scope, JToken? value)
    {
        lock (_lock)
        {
            var root = Load();
            var segments = scope.Split(':');
            var parent = root;
            foreach (var segment in segments[..^1])
            {
                if (parent[segment] is not JObject child)
                {
                    child = new JObject();
                    parent[segment] = child;
                }

                parent = child;
            }

            if (value is null)
            {
                parent.Remove(segments[^1]);
            }
            else
            {
                parent[segments[^1]] = value;
            }

            Save(root);
        }
    }

    public void Remove(string scope) => Set(scope, null);

    private static string ToPath(string scope) => string.Join(".", scope.Split(':').Select(x => $"['{x.Replace("'", "\\'")}']"));

    private JObject Load()
    {
        var path = _filePath();
        if (!File.Exists(path))
        {
            return new JObject();
        }

        var text = ReadText(path);
        return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
    }

    private void Save(JObject root)
    {
        var path = _filePath();
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path))!);
        WriteText(path, root.ToString(Formatting.Indented));
    }

    protected virtual string ReadText(string path) => File.ReadAllText(path);

    protected virtual void WriteText(string path, string text) => File.WriteAllText(path, text);
}
