/*
 * Holds the print server connection info for the agent, which it gets from the configuration
 * service over IPC and keeps current. The first read of ConnectionInfo blocks while the service is
 * asked; later reads return the cached value. An IPC ConnectionInfoChanged event replaces the
 * cache and raises the local ConnectionInfoChanged event. Each IPC reconnect fetches the value
 * again without raising that event. Every read and write of the cache goes through _lock.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Ipc.Client;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx.Synchronous;

namespace DesktopClient.Agent.Library.Providers;

public class ConnectionInfoProvider : IPrintServerConnectionInfoProvider
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Subscription handle for the IPC change event; disposing it in Dispose(bool) stops
        /// OnConnectionInfoChanged from being called.
        /// </summary>
        private readonly IDisposable _connectionInfoChanged;
        private readonly ICallerProxy<IConfigurationService> _configurationService;

        public event EventHandler<ConnectionInfo> ConnectionInfoChanged;

        private readonly object _lock = new();

        public ConnectionInfo ConnectionInfo
        {
            get
            {
                // The null check and the fetch run inside the lock, so concurrent first readers
                // cause one service call and the others wait for it. If the call throws, the field
                // stays null and the next read tries again.
                lock (_lock)
                {
                    if (_connectionInfo == null)
                    {
                        _connectionInfo = GetConnectionInfoFromService();
                    }
                    return _connectionInfo;
                }             
            }
            private set
            {
                lock (_lock)
                    _connectionInfo = value;
            }
        }

        private ConnectionInfo _connectionInfo;
        private bool _disposedValue;

        public ConnectionInfoProvider(
            ILogger<ConnectionInfoProvider> logger, ILocalSubscriberProxy ipcEvents, ICallerProxy<IConfigurationService> configurationService, IClient ipcClient)
        {
            _logger = logger;
            _connectionInfoChanged = ipcEvents.Subscribe<Shared.Models.IpcEvents.ConnectionInfoChanged>((e) => OnConnectionInfoChanged(e));
            _configurationService = configurationService;
            ipcClient.Connected += IpcClient_Connected;
        }

        /// <summary>
        /// The try/catch keeps a failed call from escaping this async void handler; on failure the
        /// previously cached value is kept.
        /// </summary>
        private async void IpcClient_Connected(object sender, EventArgs e)
        {
            try
            {
                _logger.LogDebug("Connection with service reestablished, refreshing connection info from service.");
                var newConnectionInfo = await _configurationService
                        .CallAsync(x => x.GetConnectionInfoAsync())
                        .ConfigureAwait(false);


                ConnectionInfo = newConnectionInfo;
                _logger.LogDebug("Connection info refreshed | ConnectionInfo={ConnectionInfo}", ConnectionInfo);
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Getting connection info from service failed. | Error={Message}", ex.Message);
            }
        }

        private ConnectionInfo GetConnectionInfoFromService()
        {
           // Runs the call on the thread pool and blocks until it finishes, rethrowing the
           // original exception rather than an AggregateException. The ConnectionInfo getter calls
           // this while holding _lock.
           return Task.Run(() =>
           _configurationService.CallAsync(x => x.GetConnectionInfoAsync())).WaitAndUnwrapException();

        }

        private void OnConnectionInfoChanged(Shared.Models.IpcEvents.ConnectionInfoChanged e)
        {
            // The cache is updated before the event is raised, so handlers that read
            // ConnectionInfo see the new value.
            ConnectionInfo = e.ConnectionInfo;
            ConnectionInfoChanged?.Invoke(this, e.ConnectionInfo);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                    _connectionInfoChanged?.Dispose();

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
