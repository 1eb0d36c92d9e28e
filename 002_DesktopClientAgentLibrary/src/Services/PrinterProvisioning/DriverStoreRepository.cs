/*
 * Caches the driver-captures collection for the print server. The cache is filled from the REST
 * GetDriversList call on first request. Pushed driver-store-changed messages replace it and raise
 * DriversCapturesChanged, and a server going offline clears it so the next read fetches again. A
 * lock guards the cached reference, and Dispose detaches from both the message subscription and
 * the offline event.
 */
using DesktopClient.Agent.Library.Services;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models.Messages.Topics.DriverStoreChanged;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using DesktopClient.Shared.Services;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;
public class DriverStoreRepository : IDisposable
{
    public event EventHandler<IEnumerable<DriversCapturesCollection>>? DriversCapturesChanged;
    
    private readonly RestClientApiV3PrintServer _restApiPrintServer;
    private readonly IServerConnectionMonitor _serverConnectionMonitor;
    private readonly IDisposable? _driverStoreChanged;
    private readonly object _lock = new();
    private IEnumerable<DriversCapturesCollection> _driversCapturesCollection;
    private bool _disposedValue;

    public DriverStoreRepository(RestClientApiV3PrintServer restApiPrintServer, IServerConnectionMonitor serverConnectionMonitor, SubscriberProxy<IPrintServerMessagingClient> printServerMessagingClient)
    {
        _restApiPrintServer = restApiPrintServer;
        _serverConnectionMonitor = serverConnectionMonitor;

        _driverStoreChanged = printServerMessagingClient.Subscribe<IEnumerable<DriversCapturesCollection>>(new DriverStoreChangedTopic(), OnDriverStoreChanged);
        _serverConnectionMonitor.ServerWentOffline += OnServerWentOffline;
    }

    private void OnServerWentOffline(object? sender, EventArgs e)
    {
        lock(_lock)
        {
            // Clearing to null makes the next GetDriversCapturesCollection call refetch over REST
            // instead of serving data from before the disconnect.
            _driversCapturesCollection = null;
        }
    }

    private void OnDriverStoreChanged(IEnumerable<DriversCapturesCollection> driverStoreChanged)
    {
        lock(_lock)
        {
            _driversCapturesCollection = driverStoreChanged;
        }

        // The event is raised outside the lock with the pushed collection, so handlers may read
        // the repository without blocking on it.
        DriversCapturesChanged?.Invoke(this, driverStoreChanged);
    }

    /// <summary>
    /// Serves the cache when set. Otherwise it fetches outside the lock, so two concurrent callers
    /// can both fetch, and the last one to store wins.
    /// </summary>
    public async Task<IEnumerable<DriversCapturesCollection>> GetDriversCapturesCollection(CancellationToken ct = default)
    {
        lock (_lock)
        {
            if (_driversCapturesCollection != null)
            {
                return _driversCapturesCollection;
            }
        }

        var capturesList = await _restApiPrintServer.GetDriversList(ct);
        lock(_lock)
        {
            _driversCapturesCollection = capturesList;
        }
        
        return _driversCapturesCollection;
    }

    /// <summary>
    /// The _disposedValue flag makes repeated Dispose calls do nothing after the first.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _driverStoreChanged?.Dispose();
                _serverConnectionMonitor.ServerWentOffline -= OnServerWentOffline;
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
