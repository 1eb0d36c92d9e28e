/*
 * Determines which kind of server the configured address points to, central server or print
 * server, and caches that answer in persistent storage keyed by address and port. Detection runs
 * through a resettable async lazy that StartAsync and every options change await via a
 * retry-forever loop with backoff, stopping only when the caller's token is cancelled. An internal
 * CancellationTokenSource is shared by the lazy factory, StopAsync, options-change handling and
 * ResetAndCancelCts, and is replaced each time it is cancelled. When options change, the cached
 * detection is reset, detection runs again, and ServerConnectionInfoChanged reports the result.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Service.Providers.ConnectionInfoProviders;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.RestApi;
using Nito.AsyncEx;
using Polly;
using Sellerex.Options;
using Sellerex.Storage;
using PrintServerSourceType = DesktopClient.Service.Providers.ConnectionInfoProviders.PrintServerSourceType;
using Sellerex.Async;

namespace DesktopClient.Service.Providers;

internal class ServerConnectionProvider : IStartableService, IDisposable
{
    /// <summary>
    /// Storage section and keys holding the last detected source type together with the address it
    /// was detected for.
    /// </summary>
    private const string SectionName = "ConnectionInfo";
    private const string ServerSourceKeyName = "ServerSource";
    private const string ServerAddressKeyName = "ServerAddress";

    private readonly ILogger        _logger;
    private readonly RestClientApiV2Central      _restClientApiV2Central;
    private readonly IDisposable    _connectionOptionsChanged;
    private readonly OptionsMonitorExtended<ConnectionOptions> _connectionOptions;
    private readonly IStorage _storageProvider;
    private          bool           disposedValue;

    public event EventHandler<ServerConnectionInfo> ServerConnectionInfoChanged;

    /// <summary>
    /// Created with RetryOnFailure, so a failed detection is not cached and the next access runs
    /// GetServerConnectionInfo again.
    /// </summary>
    public AsyncLazyResetable<ServerConnectionInfo> ServerConnectionInfo { get; }

    public ServerConnectionProvider(ILogger<ServerConnectionProvider> logger,
        OptionsMonitorExtended<ConnectionOptions> connectionOptions,
        RestClientApiV2Central restClientApiV2Central,
        IStorage storageProvider)
    {
        _logger = logger;
        _restClientApiV2Central = restClientApiV2Central;
        _connectionOptionsChanged = connectionOptions.OnChange(OnConnectionOptionsChanged);
        _connectionOptions = connectionOptions;
        _storageProvider = storageProvider;
        ServerConnectionInfo = new AsyncLazyResetable<ServerConnectionInfo>(GetServerConnectionInfo, AsyncLazyFlags.RetryOnFailure);
    }

    /// <summary>
    /// Its token is read by GetServerConnectionInfo when detection starts, so cancelling it aborts
    /// an in-flight status request.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    public Task StartAsync(CancellationToken ct)
    {
        // Service start completes only once the server type is known, or fails if ct is cancelled
        // first.
        return WaitForServerConnectionInfoAsync(ct);
    }

    public Task StopAsync(CancellationToken ct)
    {
        // Aborts any detection in progress by cancelling the shared token source.
        _cancellationTokenSource?.Cancel();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Cancels the running detection and resets the lazy before creating a fresh token source, so
    /// the next detection uses the new address and a live token.
    /// </summary>
    private async void OnConnectionOptionsChanged(ConnectionOptions e)
    {
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();
        ServerConnectionInfo.Reset();
        _cancellationTokenSource = new CancellationTokenSource();

        try
        {
            var serverConnectionInfo = await WaitForServerConnectionInfoAsync(_cancellationTokenSource.Token);
            ServerConnectionInfoChanged?.Invoke(this, serverConnectionInfo);
        }
        catch (Exception ex)
        {
            // This is an async void handler, so failures, including cancellation by a later
            // options change, are only logged.
            _logger.LogWarning("Waiting for the detection server connection information failed. | Error={Message}", ex.Message);
        }
    }
    private async Task<ServerConnectionInfo> GetServerConnectionInfo()
    {
        // A stored result is reused only if it was recorded for the same address and port;
        // otherwise the server is queried over the network.
        if (!TryToParseServerTypeFromStorage(out var serverType))
        {
            serverType = await GetServerType(_cancellationTokenSource.Token).ConfigureAwait(false);
            _logger.LogInformation("Server type detected | ServerType={ServerType}", serverType);
            StoreServerType(serverType);
        }

        return new ServerConnectionInfo
        {
            ConnectionInfo = new ConnectionInfo(_connectionOptions.CurrentValue.ServerAddress, _connectionOptions.CurrentValue.ServerPort, null),
            ServerSourceType = serverType
        };
    }

    /// <summary>
    /// Retries any exception, logging the delay each time, until ct is cancelled. From then on the
    /// exception propagates instead of being retried.
    /// </summary>
    public Task<ServerConnectionInfo> WaitForServerConnectionInfoAsync(CancellationToken ct)
    {
        // Registering here means cancelling the caller's token also cancels and replaces the
        // internal source, aborting the network probe in GetServerType.
        ct.Register(ResetAndCancelCts);
        return Policy.Handle<Exception>(ex => !ct.IsCancellationRequested)
            .WaitAndRetryForeverAsync(
                WellKnownRetryStrategies.ExponentialBackoffWithJitterMax30Sec, (exception, timeout) =>
                {
                    // The delay is rounded to whole seconds for the log; 2.6 s is logged as 3.
                    _logger.LogWarning(
                        "Detecting server type failed. Retry in {TotalSeconds} s. | Error={Message}",
                        Math.Round(timeout.TotalSeconds, 0), exception.Message);
                })
            .ExecuteAsync(e =>
            {
                e.ThrowIfCancellationRequested();
                // With RetryOnFailure the lazy's Task is rebuilt after a fault, so each retry
                // makes a new detection attempt instead of rethrowing the cached failure.
                return ServerConnectionInfo.Task;
            }, ct);
    }

    private void ResetAndCancelCts()
    {
        _cancellationTokenSource.Cancel();
        _cancellationTokenSource.Dispose();
        _cancellationTokenSource = new CancellationTokenSource();
    }

    /// <summary>
    /// A successful status call means a central server; an HTTP 404 is taken to mean a print
    /// server. Any other exception propagates and triggers a retry.
    /// </summary>
    private async Task<PrintServerSourceType> GetServerType(CancellationToken ct)
    {
        try
        {
            // Test if connection to central server is possible
            await _restClientApiV2Central.GetStatus(ct);
            return PrintServerSourceType.CentralServer;
        }
        catch (HttpRequestException e) when (e.StatusCode is HttpStatusCode.NotFound)
        {
            // It seems that connection to a "print server" is possible.
            return PrintServerSourceType.PrintServer;
        }
    }

    private void StoreServerType(PrintServerSourceType serverType)
    {
        // A storage failure is logged but not rethrown, so detection still returns its result;
        // only the cache is lost.
        try
        {
            var connectionOptions = _connectionOptions.CurrentValue;
            _storageProvider[SectionName, ServerAddressKeyName] = FormatAddress(connectionOptions);
            _storageProvider[SectionName, ServerSourceKeyName] = serverType.ToString();
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "Persisting information about server type failed. | Error={Message}", e.Message);
        }
    }

    /// <summary>
    /// Returns false, which forces detection, when either key is missing, storage throws, the
    /// stored address differs from the current one, or the stored text is not a known enum name.
    /// </summary>
    private bool TryToParseServerTypeFromStorage(out PrintServerSourceType serverType)
    {
        serverType = PrintServerSourceType.CentralServer;
        var connectionOptions = _connectionOptions.CurrentValue;
        string address;
        string serverSource;
        try
        {
            if (!_storageProvider.TryGetValue(SectionName, ServerAddressKeyName, out address) ||
                !_storageProvider.TryGetValue(SectionName, ServerSourceKeyName, out serverSource)) return false;
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                "Getting information about server source type failed. | Error={Message}", e.Message);
            return false;
        }
        
        // For example, a value stored as "srv01:9000" no longer matches after the port changes to
        // 9001, so the type is detected again.
        if (address != FormatAddress(connectionOptions)) return false;
        
        return Enum.TryParse(serverSource, out serverType);
    }

    /// <summary>
    /// Combines host and port, for example ServerAddress "srv01" and ServerPort 9000 give
    /// "srv01:9000", and is used both to write the cache key and to check it.
    /// </summary>
    private static string FormatAddress(ConnectionOptions connectionOptions)
    {
        return $"{connectionOptions.ServerAddress}:{connectionOptions.ServerPort}";
    }

    /// <summary>
    /// Stops options-change notifications and cancels any detection in progress; the flag makes
    /// repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                _connectionOptionsChanged?.Dispose();
                _cancellationTokenSource?.Cancel();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
