/*
 * Starts and stops the agent's background parts in a fixed order and logs each phase. StartAsync
 * initializes the tray icon and the job interaction provider, starts the IPC client, then awaits
 * the running-operations monitor, the connection service and the server sync coordinator, and
 * passes the caller's token only to the coordinator. A start failure is logged as critical and
 * rethrown to the caller. A stop failure is only logged.
 */
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Ipc.Client;
using DesktopClient.Shared.Configuration;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library;

public class CoreService
{
    private readonly ILogger _logger;
    private readonly IpcClient _ipcClient;
    private readonly ITrayIconService _trayIconService;
    private readonly ConnectionService _connectionService;
    private readonly RunningOperationsMonitor _runningOperationMonitor;
    private readonly JobInteractionProvider _jobInteractionProvider;
    private readonly ServerSyncCoordinator _serverSyncCoordinator;

    public CoreService(
        ILogger<CoreService> logger,
        IpcClient ipcClient,
        ITrayIconService trayIconService,
        ConnectionService connectionService,
        RunningOperationsMonitor runningOperationMonitor,
        JobInteractionProvider jobInteractionProvider,
        ServerSyncCoordinator serverSyncCoordinator
    )
    {
        _logger = logger;
        _ipcClient = ipcClient;
        _trayIconService = trayIconService;
        _connectionService = connectionService;
        _runningOperationMonitor = runningOperationMonitor;
        _jobInteractionProvider = jobInteractionProvider;
        _serverSyncCoordinator = serverSyncCoordinator;
    }

    /// <summary>
    /// The order matters: the connection service is initialized only after the IPC client is
    /// running, and server sync starts last. If a step throws, the later steps are skipped and the
    /// earlier ones stay started, because nothing here undoes them.
    /// </summary>
    public async Task StartAsync(CancellationToken ct)
    {
        _logger.LogInformation("Starting MDC Agent...");

        try
        {
            _trayIconService.Initialize();
            _jobInteractionProvider.Initialize();
            _ipcClient.Start();
            await _runningOperationMonitor.InitializeAsync();

            await _connectionService.InitializeAsync();
            await _serverSyncCoordinator.StartAsync(ct);
        }
        catch (Exception e)
        {
            _logger.LogCritical(e, "Starting MDC Agent failed. | Error={Message}", e.Message);
            throw;
        }

        _logger.LogInformation("MDC Agent started.");
    }

    /// <summary>
    /// Stops IPC first, then awaits the coordinator with no cancellation. Exceptions from either
    /// step are logged at error level and not rethrown, so shutdown continues in the caller.
    /// </summary>
    public async Task StopAsync()
    {
        _logger.LogInformation("Stopping MDC Agent...");

        try
        {
            _ipcClient.Stop();
            await _serverSyncCoordinator.StopAsync(CancellationToken.None);

            _logger.LogInformation("MDC Agent stopped.");
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Stopping MDC agent failed. | Error={Message}", e.Message);
        }
    }
}
