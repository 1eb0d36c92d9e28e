/*
 * Keeps the desktop client's configuration identity in step with the print server. On start it
 * restores the last stored id and name from the MDC storage section, then launches a background
 * fetch that waits for a server connection and retries with backoff until it succeeds or is
 * cancelled. Each successful fetch persists the fallback printers, writes the serialized
 * configuration to the configured file, updates the stored name and id, and raises
 * ClientConfigurationChanged when the id differs. A configuration-changed message from the
 * messaging client does not fetch directly; it raises SynchronizationRequested, and the sync
 * caller then calls HandleServerSynchronizationAsync, which fetches once without retry.
 */
using System.Collections.Concurrent;
using DesktopClient.Service.Configuration.Serializers;
using DesktopClient.Service.Jobs.FallbackPrinting;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models.Messages.Topics;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Services;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using Sellerex.Async;
using Sellerex.Storage;

namespace DesktopClient.Service.Configuration;

/// <summary>
/// Carries the new id after a fetch returns an id that differs from the one held.
/// </summary>
internal class ClientConfigurationIdChangedEventArgs : EventArgs
{
    public int Id { get; init; }
}

internal class ClientConfigurationManager:IStartableService,IServerSyncParticipant
{
    /// <summary>
    /// Raised only when a fetch returns a different id than the one held, including the first fetch
    /// when no id was stored; a name-only change does not raise it.
    /// </summary>
    public EventHandler<ClientConfigurationIdChangedEventArgs>? ClientConfigurationChanged;

    /// <summary>
    /// Section and keys under which the id and name survive restarts; StartAsync reads them and
    /// GetConfigurationAsync writes them.
    /// </summary>
    private const string SectionName = "MDC";
    private const string ConfigurationIdKey = "ConfigurationId";
    private const string ConfigurationNameKey = "ConfigurationName";
    
    private readonly ILogger _logger;
    private readonly RestClientApiV3PrintServer _restApiClient;
    private readonly IStorage _storage;
    private readonly IConfigurationSerializer _configurationSerializer;
    private readonly StorageOptions _storageOptions;
    private readonly object _lock = new();
    /// <summary>
    /// Created in StartAsync and cancelled in StopAsync; it is linked with the start token to end
    /// the background retry loop.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;
    private readonly IHostnameProvider _hostnameProvider;
    private readonly IPrintServerMessagingClient _messagingClient;
    private readonly IServerConnectionMonitor _serverConnectionMonitor;
    private readonly FallbackPrintersSecureStorage _fallbackPrintersSecureStorage;
    /// <summary>
    /// Background fetch started in StartAsync; StartAsync awaits it when nothing was stored,
    /// WaitForConfigurationAsync hands it out, and StopAsync awaits it.
    /// </summary>
    private Task _configurationTask;

    /// <summary>
    /// Becomes true once an id is restored from storage or any fetch succeeds; nothing in this
    /// class sets it back to false.
    /// </summary>
    public bool IsConfigurationAvailable { get; private set; } = false;
    public int? ConfigurationId { get; private set; }
    public string ConfigurationName { get; private set; }
        
    public event EventHandler<NeedsServerSyncEventArgs> SynchronizationRequested;
    
    public ClientConfigurationManager(
        ILogger<ClientConfigurationManager> logger,
        RestClientApiV3PrintServer restApiClient,
        IStorage storage,
        IOptions<StorageOptions> storageOptions,
        IConfigurationSerializer configurationSerializer,
        IServerConnectionMonitor serverConnectionMonitor,
        IHostnameProvider hostnameProvider,
        IPrintServerMessagingClient messagingClient,
        FallbackPrintersSecureStorage fallbackPrintersSecureStorage)
    {
        _logger = logger;
        _restApiClient = restApiClient;
        _storage = storage;
        _configurationSerializer = configurationSerializer;
        _storageOptions = storageOptions.Value;
        _hostnameProvider = hostnameProvider;
        _messagingClient = messagingClient;
        _serverConnectionMonitor = serverConnectionMonitor;
        _fallbackPrintersSecureStorage = fallbackPrintersSecureStorage;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        _cancellationTokenSource = new CancellationTokenSource();
        // An id counts only if the stored text parses as an int; a stored "42" gives
        // ConfigurationId 42 and marks the configuration available, while non-numeric text leaves
        // both unset.
        if (_storage.TryGetValue(SectionName,ConfigurationIdKey,out string str) && int.TryParse(str, out int id))
        {
            IsConfigurationAvailable = true;
            ConfigurationId = id;
        }

        if (_storage.TryGetValue(SectionName, ConfigurationNameKey, out str))
        {
            ConfigurationName = str;
        }
        
        // Not awaited here, so a stored configuration lets startup finish while the fresh fetch
        // runs in the background; the linked token ends the retries when either StopAsync or the
        // caller's token cancels.
        _configurationTask = GetConfigurationRetryForeverAsync(CancellationTokenSource.CreateLinkedTokenSource(_cancellationTokenSource.Token, ct).Token);

        // A server change notification only requests a sync with false; the fetch itself happens
        // when the sync handler runs.
        _messagingClient.Subscribe<object>(new DesktopClientConfigurationChanged(), _ =>
        {
            SynchronizationRequested?.Invoke(this, new NeedsServerSyncEventArgs(false));
        });
        
        // With no stored id there is no configuration to work with, so startup blocks until the
        // first fetch succeeds or is cancelled.
        if (!IsConfigurationAvailable)
        {
            await _configurationTask;
        }
    }

    public async Task StopAsync(CancellationToken ct)
    {
        // Cancelling first ends the retry loop and any pending connection wait, so the await below
        // can complete.
        await _cancellationTokenSource.CancelAsync().ConfigureAwait(false);
        Task ctask;
        lock (_lock) ctask = _configurationTask;
        try
        {
            // Cancellation surfaces here as an exception and is only logged at debug level, so
            // stopping does not throw because of the background task.
            await (ctask ?? Task.CompletedTask);
        }
        catch (Exception ex)
        {
            _logger.LogDebug("Stopping ClientConfigurationManager failed. | Error={Message}", ex.Message);
        }
        _cancellationTokenSource.Dispose();
    }
    
    /// <summary>
    /// Fetches once with no retry; any failure propagates to the synchronization caller.
    /// </summary>
    public Task HandleServerSynchronizationAsync(HandleServerSynchronizationParams handleServerSynchronizationParams, CancellationToken ct)
    {
        return GetConfigurationAsync(ct);
    }

    /// <summary>
    /// Returns at once when a configuration is known; otherwise it hands out the pending background
    /// fetch, which may also end faulted or cancelled.
    /// </summary>
    public Task WaitForConfigurationAsync()
    {
        if (!IsConfigurationAvailable)
        {
            return _configurationTask;
        }

        return Task.CompletedTask;
    }

    private Task GetConfigurationRetryForeverAsync(CancellationToken ct)
    {
        // Every exception except OperationCanceledException triggers another attempt after a delay
        // from ExponentialBackoffWithJitterMax30Sec; cancellation is not handled, so it ends the
        // loop.
        return Policy
            .Handle<Exception>(ex => ex is not OperationCanceledException)
            .WaitAndRetryForeverAsync(WellKnownRetryStrategies.ExponentialBackoffWithJitterMax30Sec, (exception, timeout) =>
            {
                _logger.LogWarning(
                    "Getting desktop client configuration failed. Retry in {TotalSeconds} s. | Error={Message}",
                    Math.Round(timeout.TotalSeconds, 0), exception.Message);
            })
            .ExecuteAsync(async cancellationToken =>
            {
                // Each attempt first waits for a server connection before sending the request.
                await _serverConnectionMonitor.WaitForConnectedAsync(cancellationToken);
                await GetConfigurationAsync(cancellationToken);
            }, ct);
    }

    /// <summary>
    /// Fallback printers and the configuration file are written before the stored name and id, so
    /// if either write fails the held id stays unchanged and the next attempt compares against it
    /// again.
    /// </summary>
    public async Task GetConfigurationAsync(CancellationToken ct)
    {
        var response = await _restApiClient.GetClientConfiguration(_hostnameProvider.Hostname(), ct);
        // The fallback printer list is replaced with the server's list and persisted on every
        // fetch, even when the id is unchanged.
        _fallbackPrintersSecureStorage.Value = response.FallbackPrinting.Printers;
        _fallbackPrintersSecureStorage.Persist();
        
        _logger.LogInformation("Client configuration received. | ConfigurationId={ConfigurationId}", response.Id);
        // The configuration file is rewritten on every fetch; the serializer also receives the
        // target path.
        await File.WriteAllTextAsync(_storageOptions.ConfigurationFilePath, _configurationSerializer.Serialize(_storageOptions.ConfigurationFilePath, response), ct).ConfigureAwait(false);
        
        if (ConfigurationName != response.Name)
        {
            _storage[SectionName, ConfigurationNameKey] = response.Name;
            ConfigurationName = response.Name;
        }
            
        // When no id was stored, ConfigurationId is null and never equals the returned int, so the
        // first fetch always stores the id and raises the event.
        if (ConfigurationId != response.Id)
        {
            _storage[SectionName, ConfigurationIdKey] = response.Id.ToString();
            ConfigurationId = response.Id;
            ClientConfigurationChanged?.Invoke(this, new ClientConfigurationIdChangedEventArgs{Id = ConfigurationId.Value});
        }

        IsConfigurationAvailable = true;
    }
}
