using System.Text;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Sellerex.Storage;

namespace DesktopClient.Shared.Configuration.Providers;

public static class SecureJsonConfigurationExtensions
{
    /// <summary>
    /// Adds the encrypted JSON file written by SecureJsonStorage (e.g. storage.dat) as configuration.
    /// </summary>
    public static IConfigurationBuilder AddSecureJsonFile(this IConfigurationBuilder builder, Action<SecureJsonConfigurationSource> configureSource)
    {
        var source = new SecureJsonConfigurationSource();
        configureSource(source);
        return builder.Add(source);
    }
}

public class SecureJsonConfigurationSource : JsonConfigurationSource
{
    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        EnsureDefaults(builder);
        return new SecureJsonConfigurationProvider(this);
    }
}

/// <summary>
/// Decrypts the file with the key kept beside it. A file that cannot be read leaves the section
/// empty instead of failing the start; the error is logged once a logger is handed over.
/// </summary>
public class SecureJsonConfigurationProvider : JsonConfigurationProvider, IConfigurableConfigurationProvider
{
    private ILogger? _logger;
    private Exception? _loadError;

    public SecureJsonConfigurationProvider(SecureJsonConfigurationSource source)
        : base(source)
    {
    }

    public void Configure(IServiceProvider services)
    {
        _logger = services.GetRequiredService<ILoggerFactory>().CreateLogger<SecureJsonConfigurationProvider>();
        LogLoadError();
    }

    public override void Load(Stream stream)
    {
        try
        {
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var filePath = Source.FileProvider!.GetFileInfo(Source.Path!).PhysicalPath!;
            var json = SecureJsonStorage.Decrypt(buffer.ToArray(), filePath);

            if (string.IsNullOrWhiteSpace(json))
            {
                Data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
                return;
            }

            base.Load(new MemoryStream(Encoding.UTF8.GetBytes(json)));
            _loadError = null;
        }
        catch (Exception ex)
        {
            Data = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            _loadError = ex;
            LogLoadError();
        }
    }

    private void LogLoadError()
    {
        if (_loadError is not null)
        {
            _logger?.LogError("Reading the secure storage as configuration failed. | File={File} | Error={Message}", Source.Path, _loadError.Message);
        }
    }
}
