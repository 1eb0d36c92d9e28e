using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using System.Threading.Tasks;
using System;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using DesktopClient.Ipc.Client.Services;

namespace DesktopClient.Agent.Library.Services;

public class ConfigurationService : IAsyncInitializable
{
    private readonly ICallerProxy<IConfigurationService> _configurationService;
    private readonly object _lock = new();
    private ServerConfig? _serverConfig;

#pragma warning disable CS0067
    public event EventHandler? ReinitializationNeeded;
#pragma warning restore CS0067

    public event EventHandler<ServerConfigChanged>? ServerConfigChanged;

    /// <summary>
    /// Gets the Server configuration.
    /// </summary>
    public ServerConfig? ServerConfig
    {
        get
        {
            lock (_lock)
            {
                return _serverConfig;
            }
        }
    }

    public PriceList? PriceList { get; set; }

	public ConfigurationService(ICallerProxy<IConfigurationService> configurationService, ILocalSubscriberProxy ipcEvents)
    {
        _configurationService = configurationService;
        // The subscription is never disposed, so this instance keeps receiving configuration
        // notices for the lifetime of the subscriber.
        ipcEvents.Subscribe<ServerConfigChanged>(OnServerConfigChanged);
    }

    private void OnServerConfigChanged(ServerConfigChanged e)
    {
        lock (_lock)
        {
			// A pushed configuration always replaces the cached one, unlike GetServerConfig, which
			// fills the cache only when it is empty.
			_serverConfig = e.ServerConfig;
		}

        // Listeners are notified outside the lock, so a handler that reads ServerConfig cannot
        // deadlock here.
        ServerConfigChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Retrieves the latest server configuration.
    /// </summary>
    /// <remarks>This method asynchronously fetches the server configuration and ensures thread safety.
    /// The configuration is only set once, preventing overwriting the configuration set by the OnServerConfigChanged method.
    /// Returns a <see cref="ServerConfig"/> object representing the latest configuration settings.</remarks>
    /// <returns>A <see cref="Task"/> </returns>
    public async Task<ServerConfig> GetServerConfig()
    {
        // The call is awaited without ConfigureAwait(false), so it resumes on the captured context
        // if there is one.
        var newConfiguration = await _configurationService.CallAsync(x => x.GetServerConfig());

        //The server configuration is only set once, preventing overwriting the configuration
        //set by the OnServerConfigChanged callback.
        lock (_lock)
        {
            _serverConfig ??= newConfiguration;
        }

		// The freshly fetched configuration is returned even when the cache keeps an older pushed
		// value, so the caller's result can differ from ServerConfig.
		return newConfiguration;
    }

    public Task OnInitializingAsync() => GetServerConfig();

    /// <summary>
    /// Each new connection fetches the configuration again, but that only fills the cache if it is
    /// still empty.
    /// </summary>
    public Task OnConnectingAsync() => GetServerConfig();
}
