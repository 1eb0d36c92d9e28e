/*
 * Supplies the print server address by asking the central server for this client's site and
 * parsing the site's "host:port" address. If the central server can't be reached, it falls back to
 * a cached address. InitializeAsync registers for site-change messages, IP address changes and
 * websocket disconnects, then runs a first refresh; if that refresh fails, a cached address is
 * adopted only after a TCP connection to it succeeds. Later refreshes run either through the
 * delayed executor or directly after a reconnect that follows an IP change. A successful refresh
 * that yields a different address raises ConnectionInfoChanged. _connectionInfo is shared by these
 * callbacks and the ConnectionInfo getter, and is read and written under _lock.
 */
using DesktopClient.Service.Messaging.Client;
using DesktopClient.Service.Providers.ConnectionInfoProviders;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models.Messages.Topics.SiteChanged;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx.Synchronous;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Async;
using Sellerex.Storage;

namespace DesktopClient.Service.Providers.ConnectionInfoProviders.PrintServerAddressSource;

internal sealed class CentralServerConnectionSource : IConnectionServerSource, IDisposable, IAsyncDisposable
{
    private readonly ILogger _logger;
    private readonly RestClientApiV2Central _restClientApiV2Central;
    private readonly ICentralServerMessagingClient _centralMessagingClient;
    private readonly IStorage _storage;
    private readonly IpAddressProvider _ipAddressProvider;
    private readonly ICentralServerWebSocketClient _centralServerWebSocketClient;
    private readonly RandomDelayedExecutor _randomDelayedExecutor;
    /// <summary>
    /// The current address, guarded by _lock. It stays null until a refresh or the cache check
    /// supplies one, and becomes null again when the central server reports no site.
    /// </summary>
    private ConnectionInfo? _connectionInfo;

    /// <summary>
    /// Storage section that keeps the last known address as two string entries, "address" and
    /// "port".
    /// </summary>
    private static readonly string CacheSection = "CachedServerAddress";

    /// <summary>
    /// Cancelled in DisposeAsync, which ends a pending reconnect wait in OnServerWentOffline and
    /// the refresh that wait would start.
    /// </summary>
    private readonly CancellationTokenSource _cts = new();
    private readonly object _lock = new();
    /// <summary>
    /// Uuid of the site whose address is current, used by OnSiteChanged to filter messages. It is
    /// set only when the address changes and cleared when no site is returned.
    /// </summary>
    private string? _siteUuid;

    public ConnectionInfo ConnectionInfo
    {
        get
        {
            lock (_lock)
            {
                // When no address is known yet, the getter blocks on a central-server fetch while
                // still holding the lock, so other lock users wait too. It can still return null
                // if that fetch fails or no site exists.
                if (_connectionInfo is null)
                {
                    var (_, _, connectionInfo) = UpdateConnectionInfoFromCentralAsync(_connectionInfo).WaitAndUnwrapException();
                    _connectionInfo = connectionInfo;
                }
                return _connectionInfo;
            }
        }
    }

    public event EventHandler<ConnectionInfo>? ConnectionInfoChanged;
    private IDisposable? _siteChangedSubscription;

    public CentralServerConnectionSource(ILogger<CentralServerConnectionSource> logger,
        RestClientApiV2Central restClientApiV2Central,
        ICentralServerMessagingClient centralMessagingClient,
        IStorage storage,
        IpAddressProvider ipAddressProvider,
        ICentralServerWebSocketClient centralServerWebSocketClient,
        RandomDelayedExecutorFactory randomDelayedExecutorFactory)
    {
        _logger = logger;
        _restClientApiV2Central = restClientApiV2Central;
        _centralMessagingClient = centralMessagingClient;
        _storage = storage;
        _ipAddressProvider = ipAddressProvider;
        _centralServerWebSocketClient = centralServerWebSocketClient;
        // The executor is bound to RefreshConfigurationAsync with the default token; each
        // StartTimerExecution call below schedules that refresh through it.
        _randomDelayedExecutor = randomDelayedExecutorFactory.Create("Updating print server address", RefreshConfigurationAsync);
    }

    public async Task InitializeAsync()
    {
        // Handlers are registered before the first refresh, so an event raised while that refresh
        // runs still reaches them.
        _siteChangedSubscription = _centralMessagingClient.Subscribe<SiteChanged>(new SiteChangedTopic(), OnSiteChanged);
        _ipAddressProvider.IpAddressChanged += OnIpAddressChanged;
        _centralServerWebSocketClient.ClientDisconnected += OnServerWentOffline;
        var result = await RefreshConfigurationAsync();
        // false means the fetch threw, not that the site is missing; a missing site returns true
        // and leaves the address null. Only in the false case is the cache tried.
        if (result == false)
        {
            await LoadFromCacheAndVerifyAsync();
        }
    }

    /// <summary>
    /// Waits until the websocket reconnects, then refreshes at once if the IP changed, otherwise
    /// schedules a delayed refresh. Any exception, including the cancellation from DisposeAsync,
    /// lands in the empty catch, so nothing escapes this async void handler.
    /// </summary>
    private async void OnServerWentOffline(object? sender, EventArgs e)
    {
        try
        {
            await _centralServerWebSocketClient.WaitForConnectedState(_cts.Token);
            // _ipAddressChanged is only ever set to true in this class, so after the first IP
            // change every reconnect takes the immediate-refresh path.
            if (_ipAddressChanged)
            {
                await this.RefreshConfigurationAsync(_cts.Token);
                return;
            }
            _randomDelayedExecutor.StartTimerExecution();
        }
        catch (Exception)
        { }
    }

    private void OnIpAddressChanged(object? sender, IPAddress[] e)
    {
        // Only records the change; the refresh itself waits for the next reconnect, handled in
        // OnServerWentOffline.
        _ipAddressChanged = true;
    }

    private void OnSiteChanged(SiteChanged e)
    {
        lock (_lock)
        {
            // Schedules a refresh when no address is known yet or when the message is for the
            // current site. Messages for other sites are ignored while an address is held.
            if(_connectionInfo is null || _siteUuid == e.SiteUuid)
            {
                _logger.LogInformation("SiteChanged event received, scheduling a configuration refresh. | SiteUuid={SiteUuid}", e.SiteUuid);
                _randomDelayedExecutor.StartTimerExecution();
            }
        }
    }

    /// <summary>
    /// Returns false only when the fetch threw. When central reports no site after an address was
    /// held, the event fires with null as its argument.
    /// </summary>
    public async Task<bool> RefreshConfigurationAsync(CancellationToken ct = default)
    {
        var (success, changed, newConnectionInfo) = await this.UpdateConnectionInfoFromCentralAsync(ct);
        if (success && changed)
        {
            _logger.LogInformation("Connection info changed, invoking event. | ConnectionInfo={Address}", newConnectionInfo);
            ConnectionInfoChanged?.Invoke(this, newConnectionInfo!);
        }
        return success;
    }

    /// <summary>
    /// Snapshots the current value under the lock, fetches without holding it across the await,
    /// then stores whatever the fetch returned. On failure that is the unchanged old value.
    /// </summary>
    private async Task<(bool success, bool changed, ConnectionInfo? newConnectionInfo)> UpdateConnectionInfoFromCentralAsync(CancellationToken ct)
    {
        ConnectionInfo? oldConnectionInfo = null;
        lock (_lock)
        {
            oldConnectionInfo = _connectionInfo;
        }
        var (success, changed, newConnectionInfo) = await this.UpdateConnectionInfoFromCentralAsync(
            oldConnectionInfo,
            ct);
        lock (_lock)
        {
            _connectionInfo = newConnectionInfo;
        }
        return (success, changed, newConnectionInfo);
    }

    /// <summary>
    /// Returns a triple: success is false only on an exception, changed comes from
    /// ConnectionInfo.Equals, and newConnectionInfo is the value the caller should store.
    /// </summary>
    private async Task<(bool success, bool changed, ConnectionInfo? newConnectionInfo)> UpdateConnectionInfoFromCentralAsync(ConnectionInfo? oldConnectionInfo, CancellationToken ct = new())
    {
        _logger.LogDebug("Attempting to update connection info from central server...");
        try
        {
            // Only the first site is used; a null response or an empty list takes the no-site
            // branch.
            var site = (await _restClientApiV2Central.GetSitesAsync(ct))?.Sites.FirstOrDefault();
            ConnectionInfo? connectionInfo = oldConnectionInfo;
            bool changed;
            if (site is not null)
            {
                var parsed = TryParseSiteAddress(site.Address, out connectionInfo, site.Name);
                // An unparseable address counts as success with no change, so the old value is
                // kept and the cache is left untouched.
                if (parsed == false)
                {
                    _logger.LogWarning("Failed to parse site address from central server. | ConnectionInfo={Address}", site.Address);
                    return (true, false, oldConnectionInfo);
                }
                // When the old value is null, this counts as a change. _siteUuid and the cache are
                // updated only when something changed.
                changed = connectionInfo!.Equals(oldConnectionInfo) == false;
                if (changed == true)
                {
                    _logger.LogInformation("Updating connection info from central server. | Old={OldInfo} | New={NewInfo}", oldConnectionInfo, connectionInfo);
                    _siteUuid = site.Uuid;
                    this.CacheServerInfo(connectionInfo);
                }
            }
            else
            {
                _logger.LogWarning("No site configuration found on central server for this client.");
                // Losing the site counts as a change only if an address was held; the cache
                // section is cleared either way.
                changed = oldConnectionInfo is { };
                connectionInfo = null; 
                _siteUuid = null;
                this.CacheServerInfo(null);
            }
            return (true, changed, connectionInfo);
        }
        catch (HttpRequestException hEx)
        {
            // An HttpRequestException logs only its message, while other exceptions, including
            // cancellation, log the full exception. Both paths keep the old value and report
            // failure.
            _logger.LogWarning("Error while requesting site settings from central server. | Error={Message}", hEx.Message);
            return (false, false, oldConnectionInfo);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error while requesting site settings from central server.");
            return (false, false, oldConnectionInfo);
        }
    }

    /// <summary>
    /// Splits at the last colon, so the host may itself contain colons. For example, "fe80::1:631"
    /// gives host "fe80::1", which CheckHostName accepts as IPv6, and port 631. ":631" and "host:"
    /// fail the index check, and the site name is passed through only into the new value.
    /// </summary>
    private bool TryParseSiteAddress(string? address, out ConnectionInfo? connectionInfo, string? name = null)
    {
        connectionInfo = null;
        if (string.IsNullOrWhiteSpace(address))
        {
            return false;
        }
        int lastColonIndex = address.LastIndexOf(':');
        if (lastColonIndex <= 0 || lastColonIndex == address.Length - 1)
        {
            return false;
        }
        var host = address.Substring(0, lastColonIndex);
        var portSpan = address.AsSpan((lastColonIndex + 1));

        var computedUriHostType = Uri.CheckHostName(host);
        if (computedUriHostType == UriHostNameType.Unknown)
        {
            _logger.LogWarning("Invalid host name detected. | Host={Host}", host);
            return false;
        }

        if (int.TryParse(portSpan, out var port))
        {
            connectionInfo = new ConnectionInfo(host, port, name);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs only when the first refresh failed. No event is raised and _siteUuid stays null, so
    /// once a cached address is adopted, OnSiteChanged ignores messages that carry a site uuid.
    /// </summary>
    private async Task LoadFromCacheAndVerifyAsync()
    {
        var cachedInfo = this.LoadFromCache();
        if (cachedInfo is null)
        {
            _logger.LogInformation("No cached print server address found.");
            return;
        }

        _logger.LogInformation("Found cached print server address. Verifying connection... | Address={CachedAddress}", cachedInfo);

        try
        {
            using var testTcpClient = new TcpClient();
            using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            // The 10-second token cancels ConnectAsync, which lands in the catch below, leaving
            // _connectionInfo unchanged.
            await testTcpClient.ConnectAsync(cachedInfo.Address, cachedInfo.Port, timeoutCts.Token);
            _logger.LogInformation("Print server address restored from cache and is reachable. | Address={CachedAddress}", cachedInfo);
            lock (_lock)
            {
                _connectionInfo = cachedInfo;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Cannot reach cached print server. | Address={CachedAddress}", cachedInfo);
        }
    }

    /// <summary>
    /// Returns null when the address is empty, when the port entry is not an int, or when storage
    /// throws. The site name is never cached, so a restored value has none.
    /// </summary>
    private ConnectionInfo? LoadFromCache()
    {
        try
        {
            var cachedAddress = _storage[CacheSection, "address"];
            var cachedPort = _storage[CacheSection, "port"];
            if (!string.IsNullOrEmpty(cachedAddress) && int.TryParse(cachedPort, out var port))
            {
                return new ConnectionInfo(cachedAddress, port);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to load server info from cache.");
        }
        return null;
    }

    /// <summary>
    /// null removes the whole section; otherwise address and port are written as separate entries.
    /// Errors are logged rather than thrown, so a storage failure cannot fail a refresh.
    /// </summary>
    private void CacheServerInfo(ConnectionInfo? serverInfo)
    {
        try
        {
            if (serverInfo is null)
            {
                _storage.RemoveSection(CacheSection);
                _logger.LogInformation("Cleared cached server info.");
                return;
            }

            _storage[CacheSection, "address"] = serverInfo.Address;
            _storage[CacheSection, "port"] = serverInfo.Port.ToString();
            _logger.LogInformation("Saved server info to cache. | Address={Address}", serverInfo);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to cache server info.");
        }
    }

    #region IDisposable & IAsyncDisposable Implementation
    private bool _disposed = false;
    private bool _ipAddressChanged;

    /// <inheritdoc />
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <inheritdoc />
    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore();
        // DisposeAsync cancels the token first, then releases subscriptions and the executor
        // through the same managed cleanup as Dispose().
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Core of the dispose pattern. Cleans up managed resources.
    /// </summary>
    /// <param name="disposing">True if called from Dispose() or DisposeAsync().</param>
    private void Dispose(bool disposing)
    {
        // _disposed turns repeat calls into no-ops; DisposeAsyncCore checks it as well, so the
        // token is cancelled at most once.
        if (_disposed) return;

        if (disposing)
        {
            // Dispose managed state (managed objects).
            _cts.Dispose();
            _siteChangedSubscription?.Dispose();
            _randomDelayedExecutor.Dispose();
            // Detaching the handlers drops the references the event sources hold to this instance.
            _centralServerWebSocketClient.ClientDisconnected -= OnServerWentOffline;
            _ipAddressProvider.IpAddressChanged -= OnIpAddressChanged;
        }

        _disposed = true;
    }

    /// <summary>
    /// Asynchronous core to dispose resources.
    /// This is separate from the main Dispose(bool) to handle async-specific disposal.
    /// </summary>
    private async ValueTask DisposeAsyncCore()
    {
        if (_disposed) return;

        // Cancelling first wakes OnServerWentOffline's wait before Dispose(true) disposes the
        // token source.
        await this._cts.CancelAsync();
    }
    #endregion
}
