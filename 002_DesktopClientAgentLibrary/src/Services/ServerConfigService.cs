/*
 * Holds the latest server configuration, fetched through the configuration service proxy on
 * initialization and on reconnection. It is replaced whenever a ServerConfigChanged IPC event
 * arrives, and that event is then re-raised to local subscribers. A lock guards the stored
 * reference so readers see each replacement whole.
 */
using System.Linq.Expressions;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Services;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.ServerConfig;

namespace DesktopClient.Agent.Library.Services
{
    public class ServerConfigService : IAsyncInitializable
    {
        public event EventHandler<ServerConfigChanged>? ServerConfigChanged;

        private readonly object _lock = new();
        private readonly ICallerProxy<IConfigurationService> _configurationService;
        private ServerConfig? _serverConfig;

        /// <summary>
        /// Returns null until the first fetch or change event, even though the property type is not
        /// marked nullable.
        /// </summary>
        public ServerConfig ServerConfig
        {
            get
            {
                lock (_lock)
                {
                    return _serverConfig;
                }
            }
        }

        /// <summary>
        /// Not locked and not set anywhere in this class, unlike ServerConfig.
        /// </summary>
        public PriceList PriceList
        {
            get; set;
        }

        public ServerConfigService(ICallerProxy<IConfigurationService> configurationService, 
                                   ILocalSubscriberProxy ipcEvents)
        {
            _configurationService = configurationService;
            ipcEvents.Subscribe<ServerConfigChanged>(OnServerConfigChanged);
        }

        private void OnServerConfigChanged(ServerConfigChanged e)
        {
            lock(_lock)
            {
                _serverConfig = e.ServerConfig;
            }


            // Re-raised outside the lock, so handlers reading ServerConfig do not contend with the
            // update.
            ServerConfigChanged?.Invoke(this, e);
        }

        public Task OnInitializingAsync()
        {
            return GetServerConfig();
        }

        public Task OnReconnectingAsync()
        {
            return GetServerConfig();
        }

        /// <summary>
        /// Both initialization hooks discard the returned config; the stored field is what readers
        /// use.
        /// </summary>
        private async Task<ServerConfig?> GetServerConfig()
        {
            var serverConfig = await _configurationService.CallAsync(x => x.GetServerConfigAsync()).ConfigureAwait(continueOnCapturedContext: false);
            lock (_lock)
            {
                _serverConfig = serverConfig;
            }
            return serverConfig;
        }
    }
}
