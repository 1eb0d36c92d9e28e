using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Ini;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Shared.Configuration.Providers;

public static class IniConfigurationWithChangesLoggerExtensions
{
    /// <summary>
    /// Adds an INI file whose reloads log the keys that changed.
    /// </summary>
    public static IConfigurationBuilder AddIniFileWithChangesLogger(this IConfigurationBuilder builder, Action<IniConfigurationSource> configureSource)
    {
        var source = new IniConfigurationSourceWithChangesLogger();
        configureSource(source);
        return builder.Add(source);
    }
}

public class IniConfigurationSourceWithChangesLogger : IniConfigurationSource
{
    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        EnsureDefaults(builder);
        return new IniConfigurationProviderWithChangesLogger(this);
    }
}

public class IniConfigurationProviderWithChangesLogger : IniConfigurationProvider, IConfigurableConfigurationProvider
{
    private ILogger? _logger;

    public IniConfigurationProviderWithChangesLogger(IniConfigurationSource source)
        : base(source)
    {
    }

    public void Configure(IServiceProvider services)
    {
        _logger = services.GetRequiredService<ILoggerFactory>().CreateLogger<IniConfigurationProviderWithChangesLogger>();
    }

    public override void Load(Stream stream)
    {
        var previous = new Dictionary<string, string?>(Data, StringComparer.OrdinalIgnoreCase);
        base.Load(stream);

        if (_logger is null)
        {
            return;
        }

        foreach (var (key, value) in Data)
        {
            if (!previous.TryGetValue(key, out var oldValue))
            {
                _logger.LogInformation("Setting added. | File={File} | Key={Key} | Value={Value}", Source.Path, key, value);
            }
            else if (oldValue != value)
            {
                _logger.LogInformation("Setting changed. | File={File} | Key={Key} | OldValue={OldValue} | Value={Value}", Source.Path, key, oldValue, value);
            }
        }

        foreach (var key in previous.Keys.Where(key => !Data.ContainsKey(key)))
        {
            _logger.LogInformation("Setting removed. | File={File} | Key={Key}", Source.Path, key);
        }
    }
}
