using System.Globalization;
using Claunia.PropertyList;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace DesktopClient.Shared.Configuration.Providers;

/// <summary>
/// macOS settings: the system preferences plist, one nested dictionary per section (the shape
/// the service's plist serializer writes). Edits are reloaded.
/// </summary>
public class SettingsConfigurationSourceMac : FileConfigurationSource
{
    public const string SettingsFolder = "/Library/Preferences";
    public const string SettingsFile = "cz.fennono.mdc.plist";

    public SettingsConfigurationSourceMac()
    {
        Path = SettingsFile;
        FileProvider = new PhysicalFileProvider(SettingsFolder);
        ReloadOnChange = true;
        Optional = false;
        ReloadDelay = 500;
    }

    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        EnsureDefaults(builder);
        return new PlistConfigurationProvider(this);
    }
}

public class PlistConfigurationProvider : FileConfigurationProvider
{
    public PlistConfigurationProvider(FileConfigurationSource source)
        : base(source)
    {
    }

    public override void Load(Stream stream)
    {
        var data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
        Flatten(PropertyListParser.Parse(stream), null, data);
        Data = data;
    }

    private static void Flatten(NSObject value, string? key, IDictionary<string, string?> data)
    {
        switch (value)
        {
            case NSDictionary dictionary:
                foreach (var (childKey, child) in dictionary)
                {
                    Flatten(child, key is null ? childKey : ConfigurationPath.Combine(key, childKey), data);
                }
                break;
            case NSArray array:
                for (var i = 0; i < array.Count; i++)
                {
                    Flatten(array[i], ConfigurationPath.Combine(key ?? string.Empty, i.ToString(CultureInfo.InvariantCulture)), data);
                }
                break;
            default:
                if (key is not null)
                {
                    data[key] = Convert.ToString(value.ToObject(), CultureInfo.InvariantCulture);
                }
                break;
        }
    }
}
