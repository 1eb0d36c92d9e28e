/*
 * Keeps the agent's server connection state and drives the services that depend on it. Connect
 * first asks PreConnectionValidationService for a full validation. On a pass it runs four services
 * in a fixed order, calling OnInitializingAsync until one full round succeeds and
 * OnReconnectingAsync after that, then reports Connected; a failure reports Disconnected, starts a
 * 30-second retry timer and rethrows. Every entry point, the timer callback and the validation
 * handler take one AsyncLock before calling Connect, which takes no lock itself because AsyncLock
 * is not reentrant. InitializeAsync must run first so that validation changes reach this class.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks;
using DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Extensions;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using System.Net.Http;
using System.Timers;

namespace DesktopClient.Agent.Library.Services.Connection;

public class ConnectionService : IDisposable, IServerSyncParticipant
{
    private readonly ILogger _logger;
    private readonly System.Timers.Timer _reconnectionTimer;
    private readonly IAsyncInitializable[] _initializablesServices;
    private readonly PreConnectionValidationService _preConnectionValidationService;

    private bool _disposedValue;
    private readonly AsyncLock _lock = new();

    private bool _initialized;

    public ConnectionState ConnectionState { get; private set; }

    public bool Connected => ConnectionState == ConnectionState.Connected;

    public bool Disconnected => ConnectionState == ConnectionState.Disconnected;

    public event EventHandler<ConnectionState>? StateChanged;

    /// <summary>
    /// The accessors discard every handler, so subscribers to SynchronizationRequested are never
    /// called.
    /// </summary>
    public event EventHandler<NeedsServerSyncEventArgs> SynchronizationRequested
    {
        add
        {
        }

        remove
        {
        }
    }

    public ConnectionService(
        ILogger<ConnectionService> logger,
        PreConnectionValidationService preConnectionValidationService,
        LogoProvider logoProvider,
        ServerConfigService serverConfigService,
        UserSessionManager userSessionManager,
        PrinterProvisioningService printerProvisioningService
    )
    {
        _logger = logger;


        // The array order is the order of the Connect calls: server config, logo, user session,
        // then printer provisioning.
        _initializablesServices = [serverConfigService, logoProvider, userSessionManager, printerProvisioningService];

        // AutoReset keeps its default of true, so once started the timer fires every 30 seconds
        // until Connect stops it.
        _reconnectionTimer = new(TimeSpan.FromSeconds(30).TotalMilliseconds);
        // The handler is async void, which is why TryReconnectAsync swallows the exception Connect
        // rethrows.
        _reconnectionTimer.Elapsed += async (_, _) => await TryReconnectAsync();

        _preConnectionValidationService = preConnectionValidationService;
    }

    private async Task TryReconnectAsync()
    {
        try
        {
            using (await _lock.LockAsync())
            {
                await Connect();
            }
        }
        catch (Exception)
        {
            // NOP
        }
    }

    public async Task InitializeAsync()
    {
        using (await _lock.LockAsync())
        {
            try
            {
                await _preConnectionValidationService.InitializeAsync();
                _preConnectionValidationService.ValidationStateChanged += OnValidationStateChanged;
                await Connect().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // The failure is not rethrown, so callers of InitializeAsync never see it.
                _logger.LogError("Connecting to server failed. | Error={Message}", ex.Message);
            }
        }
    }

    public async Task EnsureConnectedStateAsync()
    {
        using (await _lock.LockAsync())
        {
            // Only Disconnected triggers a new attempt. If Connect throws, that exception
            // propagates instead of the InvalidOperationException below.
            if (Disconnected)
            {
                await Connect().ConfigureAwait(false);
            }

            if (ConnectionState != ConnectionState.Connected)
                throw new InvalidOperationException($"MDC is not connected to the print server. | State={ConnectionState}");
        }
    }

    private async Task<bool> ArePreconditionsForConnectingFilledAsync()
    {
        var currentValidationState = await _preConnectionValidationService.GetValidationStateInfoAsync();
        return currentValidationState.State == ValidationState.Passed;
    }

    /// <summary>
    /// A pass only connects before the first successful round; after that, reconnection is left to
    /// the retry timer and to callers. A failure only demotes Connected, leaves Connecting or
    /// Disconnected as they are, and does not start the timer.
    /// </summary>
    private async void OnValidationStateChanged(object? sender, ValidationStateChangedEventArgs e)
    {
        using (await _lock.LockAsync())
        {
            var validationStatePassed = e.ValidationInfo.State == ValidationState.Passed;

            if (validationStatePassed && !_initialized)
            {
                await TryToConnect();
            }
            else if (!validationStatePassed && Connected)
            {
                SetState(ConnectionState.Disconnected);
            }
        }
    }

    private async Task TryToConnect()
    {
        try
        {
            // Connect rethrows after logging, and the handler above is async void, so the
            // exception is discarded here.
            await Connect();
        }
        catch
        {
            // NOP
        }
    }

    private async Task Connect()
    {
        _reconnectionTimer.Stop();

        // A failed validation returns without arming the retry timer, which was just stopped.
        var ready = await ArePreconditionsForConnectingFilledAsync();
        if (ready is false)
        {
            SetState(ConnectionState.Disconnected);
            return;
        }

        try
        {
            SetState(ConnectionState.Connecting);

            foreach (var service in _initializablesServices)
            {
                // _initialized is set only after the loop. A round that fails midway therefore
                // repeats OnInitializingAsync on every service, including those that already
                // completed it.
                if (_initialized)
                {
                    await service.OnReconnectingAsync().ConfigureAwait(false);
                    continue;
                }

                await service.OnInitializingAsync().ConfigureAwait(false);
            }

            _initialized = true;
            _logger.LogInformation("All services initialized.");
            SetState(ConnectionState.Connected);
        }
        catch (Exception ex)
        {
            _logger.LogStackTraceIfNotType<HttpRequestException>(LogLevel.Error, ex, "Initializing services failed after connection established with server. | Error={Message}", ex.Message);
            SetState(ConnectionState.Disconnected);
            _reconnectionTimer.Start();
            throw;
        }
    }

    /// <summary>
    /// StateChanged is raised only on an actual change. Callers hold the lock, so handlers run
    /// while it is held.
    /// </summary>
    private void SetState(ConnectionState state)
    {
        if (ConnectionState == state) return;
        ConnectionState = state;
        StateChanged?.Invoke(this, ConnectionState);
    }

    public async Task HandleServerSynchronizationAsync(HandleServerSynchronizationParams handleServerSynchronizationParams, CancellationToken ct)
    {
        if (!handleServerSynchronizationParams.ServerAddressChanged)
        {
            await EnsureConnectedStateAsync();
            return;
        }

        // Subscribers see Disconnected before the new attempt; once a round has succeeded,
        // services get OnReconnectingAsync. Errors from Connect propagate to the caller.
        using (await _lock.LockAsync(ct))
        {
            SetState(ConnectionState.Disconnected);
            await Connect();
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _preConnectionValidationService.ValidationStateChanged -= OnValidationStateChanged;
                _reconnectionTimer.Stop();
                _reconnectionTimer.Dispose();
            }

            _disposedValue = true;
        }
    }
    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
