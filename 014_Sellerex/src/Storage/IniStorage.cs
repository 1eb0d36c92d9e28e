using PeanutButter.INI;
using Sellerex.Storage.SecureStorage;

namespace Sellerex.Storage;

/// <summary>
/// <see cref="IStorage"/> kept in the INI file named by <see cref="IStorageFileProvider"/>.
/// </summary>
public class IniStorage : IStorage
{
    private readonly object _lock = new();
    private readonly INIFile _file;

    public IniStorage(IStorageFileProvider fileProvider)
    {
        var path = fileProvider.GetFilePath();
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path))!);
        _file = new INIFile(path);
    }

    public string? this[string section, string key]
    {
        get
        {
            lock (_lock)
            {
                return _file.HasSetting(section, key) ? _file.GetValue(section, key, null) : null;
            }
        }
        set
        {
            lock (_lock)
            {
                if (value is null)
                {
                    _file.RemoveValue(section, key);
                }
                else
                {
                    _file.SetValue(section, key, value);
                }

                _file.Persist();
            }
        }
    }

    public bool TryGetValue(string section, string key, out string value)
    {
        value = this[section, key]!;
        return value is not null;
    }

    public void RemoveSection(string section)
    {
        lock (_lock)
        {
            _file.RemoveSection(section);
            _file.Persist();
        }
    }
}

public class SystemTemporaryStorage : ITemporaryStorage
{
    public string GetTempPath() => Path.GetTemporarySafeFile();
}
