namespace Sellerex.Storage;

/// <summary>
/// String values grouped in sections, saved on every change.
/// </summary>
public interface IStorage
{
    string? this[string section, string key] { get; set; }

    bool TryGetValue(string section, string key, out string value);

    void RemoveSection(string section);
}

public interface ITemporaryStorage
{
    /// <summary>
    /// A new unique file path in the temporary folder.
    /// </summary>
    string GetTempPath();
}
