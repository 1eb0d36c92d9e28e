namespace DesktopClient.Shared.Configuration.Providers;

/// <summary>
/// A configuration provider that needs services from the built host (a logger, the storage key),
/// handed over once the host exists.
/// </summary>
public interface IConfigurableConfigurationProvider
{
    void Configure(IServiceProvider services);
}
