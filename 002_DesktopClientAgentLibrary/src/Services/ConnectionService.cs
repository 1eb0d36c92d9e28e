/*
 * Tracks the agent's connection state and drives a set of async-initializable services through
 * each connect attempt. Connect requires a healthy health-check result and a started service
 * client, then awaits each service's first-time initialization or, on later attempts, its
 * connecting hook, and reports Connected. If a service fails, Connect reports Disconnected and
 * starts a 30-second timer that tries again. Health changes, service-client state changes and
 * reinitialization requests from the services reach Connect through one single-slot async
 * semaphore, and every state change is raised through StateChanged.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Services.HealthCheck;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.VisualStudio.Threading;
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Services;

public class ConnectionService : IDisposable
{
    private readonly Microsoft.Extensions.Logging.ILogger _logger;
    private readonly System.Timers.Timer _reconnectionTimer;
    private readonly IAsyncInitializable[] _initializablesServices;
    private readonly ServiceClientStateProvider _desktopClientServiceStateProvider;
    private readonly HealthCheckService _healthCheckService;
    private readonly GeneralOptions _generalOptions;
    /// <summary>
    /// Single-slot gate so that timer retries, event handlers and EnsureConnectedStateAsync never
    /// run Connect at the same time.
    /// </summary>
    private readonly AsyncSemaphore _semaphore = new(1);
    private bool _disposedValue;
    /// <summary>
    /// Stays false until one Connect pass has completed every service, and selects
    /// OnInitializingAsync (false) or OnConnectingAsync (true) for each service.
    /// OnReinitializationNeeded clears it.
    /// </summary>
    private bool _initialized = false;

    public ConnectionService(Microsoft.Extensions.Logging.ILogger<ConnectionService> logger, IOptions<GeneralOptions> generalOptions, HealthCheckService healthCheckService, IAsyncInitializable[] asyncInitializables, ServiceClientStateProvider desktopClientServiceStateProvider)
    {
        _logger = logger;
        _initializablesServices = asyncInitializables;
        // 30 000 ms interval. Connect stops the timer when it begins and starts it again only
        // after a service fails, so while it runs it keeps retrying at that interval.
        _reconnectionTimer = new System.Timers.Timer(TimeSpan.FromSeconds(30).TotalMilliseconds);
        // Elapsed is raised on a pool thread. ConnectUnderGateAsync takes the gate before it calls
        // Connect.
        _reconnectionTimer.Elapsed += (sender, eventargs) => Task.Run(ConnectUnderGateAsync);
        _desktopClientServiceStateProvider = desktopClientServiceStateProvider;
        _healthCheckService = healthCheckService;

        _generalOptions = generalOptions.Value;
    }

    public ConnectionState ConnectionState { get; private set; }

    public bool Connected => ConnectionState == ConnectionState.Connected;

    public bool Disconnected => ConnectionState == ConnectionState.Disconnected;

    public event EventHandler<ConnectionState> StateChanged;

    /// <summary>
    /// Failures are logged by message only and not rethrown. A service failure has already started
    /// the retry timer. Failed preconditions start no timer, so the next attempt waits for a health
    /// or service-client state event.
    /// </summary>
    public async Task InitializeAsync()
    {
        try
        {
            await Connect().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError("Connecting to server failed. | Error={Message}", ex.Message);
        }
    }

    private async void OnReinitializationNeeded(object sender, EventArgs e)
    {
        try
        {
            using var releaser = await _semaphore.EnterAsync().ConfigureAwait(false);

            // With the flag cleared, the next Connect runs OnInitializingAsync again on every
            // service instead of OnConnectingAsync.
            _initialized = false;

            // When not connected, only the flag is reset, and the full initialization happens at
            // the next successful connect.
            if (ConnectionState == ConnectionState.Connected)
            {
                _logger.LogInformation("Reinitialization requested");
                await Connect().ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "OnReinitializationNeeded failed");
        }
    }

    /// <summary>
    /// Connect is retried only from Disconnected. After that, any state other than Connected
    /// throws. For example, if preconditions fail, Connect sets Disconnected and this throws with
    /// State=Disconnected. A service failure propagates Connect's own exception instead.
    /// </summary>
    public async Task EnsureConnectedStateAsync()
    {
        using var releaser = await _semaphore.EnterAsync().ConfigureAwait(false);

        if (Disconnected)
        {
            await Connect().ConfigureAwait(false);
        }

        if (ConnectionState != ConnectionState.Connected)
        {
            throw new InvalidOperationException($"VELRENIA is not connected to the print server. | State={ConnectionState}");
        }
    }

    private async void OnHealthyStateChanged(object sender, HealthStateChangedEventArgs e)
    {
        using var releaser = await _semaphore.EnterAsync().ConfigureAwait(false);
        // Only two transitions matter here. A healthy result while disconnected triggers a connect
        // attempt, and an unhealthy result while connected drops to Disconnected. Any other
        // combination, such as healthy while Connecting, is ignored.
        if (e.State.IsHealthy && Disconnected)
        {
            await TryToConnectAsync().ConfigureAwait(false);
        }
        else if (!e.State.IsHealthy && Connected)
        {
            ConnectionState = ConnectionState.Disconnected;
            StateChanged?.Invoke(this, ConnectionState);
        }
    }

    private async Task TryToConnectAsync()
    {
        try
        {
            await Connect().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogError("Connection initialization failed after health check changed. | Error={Message}", ex.Message);
        }
    }

    /// <summary>
    /// Both must hold. The health result comes from HealthCheckService's own locked check, which
    /// runs all checks again rather than reading a cached value.
    /// </summary>
    private async Task<bool> ArePreconditionsForConnectingFilled()
    {
        var healthCheckInfo = await _healthCheckService.CheckHealthyState().ConfigureAwait(false);

        return healthCheckInfo.IsHealthy && _desktopClientServiceStateProvider.IsStarted;
    }

    /// <summary>
    /// Runs only while the state still reads NotInitialized, and Connect moves the state away from
    /// that value through SetState on the paths that follow.
    /// </summary>
    private void InitializeEventHandlers()
    {
        foreach (var service in _initializablesServices)
        {
            service.ReinitializationNeeded += OnReinitializationNeeded;
        }
        _healthCheckService.HealthStateChanged += OnHealthyStateChanged;
        _desktopClientServiceStateProvider.ServiceClientStateChanged += OnDesktopClientServiceStateChanged;
    }

    private async void OnDesktopClientServiceStateChanged(object sender, Shared.Models.HostedServiceState desktopClientServiceState)
    {
        using var releaser = await _semaphore.EnterAsync().ConfigureAwait(false);

        // Decides by the provider's PlatformState, not by the event argument.
        var platformState = _desktopClientServiceStateProvider.PlatformState;
        if (platformState == Shared.Models.HostedServiceState.Running && Disconnected)
        {
            await TryToConnectAsync().ConfigureAwait(false);
        }
        else if (platformState != Shared.Models.HostedServiceState.Running && Connected)
        {
            SetState(ConnectionState.Disconnected);
        }
    }

    private async Task ConnectUnderGateAsync()
    {
        using var releaser = await _semaphore.EnterAsync().ConfigureAwait(false);
        await Connect().ConfigureAwait(false);
    }

    /// <summary>
    /// Callers hold the gate, except InitializeAsync, which calls it without it.
    /// </summary>
    private async Task Connect()
    {
        // Stopped first so the timer cannot fire during this attempt.
        _reconnectionTimer.Stop();
        if (ConnectionState == ConnectionState.NotInitialized)
        {
            InitializeEventHandlers();
        }

        // Failed preconditions give Disconnected without throwing and without starting the timer.
        if (!await ArePreconditionsForConnectingFilled().ConfigureAwait(false))
        {
            SetState(ConnectionState.Disconnected);
            return;
        }

        try
        {
            SetState(ConnectionState.Connecting);
            // Services run one after another in array order, and the first one that throws skips
            // the rest. Because _initialized is left unchanged, a retry repeats the same phase on
            // every service. For example, if the second of three fails on the first pass, the next
            // pass calls OnInitializingAsync again on all three.
            foreach (var service in _initializablesServices)
            {
                if (_initialized)
                {
                    await service.OnConnectingAsync().ConfigureAwait(false);
                }
                else
                {
                    await service.OnInitializingAsync().ConfigureAwait(false);
                }
            }

            _initialized = true;
            _logger.LogInformation("All services initialized.");
            SetState(ConnectionState.Connected);
        }
        catch (Exception ex)
        {
            _logger.LogStackTraceIfNotType<HttpRequestException>(Microsoft.Extensions.Logging.LogLevel.Error, ex, "Initializing services failed after connection established with server. | Error={Message}", ex.Message);
            SetState(ConnectionState.Disconnected);
            // Schedules the next attempt for 30 seconds later, and the rethrow lets the caller see
            // the failure.
            _reconnectionTimer.Start();
            throw;
        }
    }

    /// <summary>
    /// Raises StateChanged only on a real change, so repeated Disconnected results from failed
    /// attempts notify once.
    /// </summary>
    private void SetState(ConnectionState state)
    {
        if (ConnectionState == state)
        {
            return;
        }
        ConnectionState = state;
        StateChanged?.Invoke(this, ConnectionState);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Removes only the health-check subscription. The flag makes any later calls do nothing.
        if (!_disposedValue)
        {
            if (disposing)
            {
                _healthCheckService.HealthStateChanged -= OnHealthyStateChanged;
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
