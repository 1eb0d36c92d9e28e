/*
 * Starts and stops the platform's startable services in a fixed order and publishes the overall
 * host state over IPC. StartAsync walks the dictionary in insertion order: it announces each
 * service's target state, starts the service and records it as started. StopAsync stops the
 * recorded services in reverse order. ChangeServiceState publishes only when the state actually
 * changes, so consecutive services that share a state produce a single event.
 */
using DesktopClient.Ipc.Server;
using DesktopClient.Service.Configuration;
using DesktopClient.Service.Jobs.Lpr;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.Messaging.Client;
using DesktopClient.Service.Providers;
using DesktopClient.Service.Upgrade.JobsUpgrade;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using PrinterDriverCore;
using Sellerex.Async;

namespace DesktopClient.Service.Startups;

internal class PlatformService : IPlatformService
{
    /// <summary>
    /// Holds only services whose StartAsync completed, so a service that throws on start, and every
    /// service after it, is left out of the stop sequence.
    /// </summary>
    private readonly List<IStartableService> _startedServices = [];
    private readonly ILogger _logger;
    private readonly AppOptions _appOptions;
    private readonly ILocalPublisher _ipcEvents;
    private readonly Dictionary<IStartableService, HostedServiceState> _startableServices2State;
    private readonly IHostEnvironment _hostEnvironment;
    private HostedServiceState _state = HostedServiceState.Initializing;

    public PlatformService(ILogger<HostedService> logger,
        IOptions<AppOptions> appOptions,
        IHostEnvironment hostEnvironment,

        CommandClient commandClient,
        LocalJobManager localJobManager,
        JobManagerProvider jobManagerProvider,
        LprServer lprServer,
        LocalPrintMonitoringProxy localPrintMonitoringProxy,
        IpcServer ipcServer,
        WebSocketClientsManager webSocketClientsManager,
        JobsUpgrader jobsUpgrader,

        IPrinterDriverCore printerDriverCore,
        ClientConfigurationManager clientConfigurationManager,

        ILocalPublisher ipcEvents,
        ServerConnectionProvider serverConnectionProvider,
        IPrintServerConnectionInfoProvider printServerConnectionInfoProvider,
        ServerSyncCoordinator serverSyncCoordinator,
        IJobProcessorManager jobProcessorManager
    )
    {
        _hostEnvironment = hostEnvironment;
        _logger = logger;
        _appOptions = appOptions.Value;
        // The initializer order is the start order, which depends on Dictionary enumerating
        // entries in insertion order when none are removed. Each value is the state published
        // before that service starts, so the state goes from Connecting to Initializing to
        // Starting, and then to Running. The as-cast yields null if the provider does not
        // implement IStartableService, and the dictionary throws on a null key.
        _startableServices2State = new()
        {
            {ipcServer, HostedServiceState.Connecting},

            {serverConnectionProvider, HostedServiceState.Connecting},
            {(printServerConnectionInfoProvider as IStartableService)!, HostedServiceState.Connecting},
            {serverSyncCoordinator, HostedServiceState.Connecting},
            {webSocketClientsManager, HostedServiceState.Connecting},

            {clientConfigurationManager, HostedServiceState.Initializing},
            {commandClient, HostedServiceState.Starting},
            {jobManagerProvider, HostedServiceState.Starting},
            {jobsUpgrader, HostedServiceState.Starting},
            {localJobManager, HostedServiceState.Starting},
            {localPrintMonitoringProxy, HostedServiceState.Starting},
            {lprServer, HostedServiceState.Starting},
            {jobProcessorManager, HostedServiceState.Starting},
            {printerDriverCore, HostedServiceState.Starting},
        };

        _ipcEvents = ipcEvents;
    }

    public async Task StartAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Starting Desktop Client | AppVersion={Version} | Environment={Environment}",
            _appOptions.Version, _hostEnvironment.EnvironmentName);

        foreach ((IStartableService service, HostedServiceState targetState) in _startableServices2State)
        {
            await ChangeServiceState(targetState);
            await service.StartAsync(stoppingToken);
            _startedServices.Add(service);
        }

        // Running is published only after every service has started. An exception from any start
        // propagates out of the loop, so this line is never reached.
        await ChangeServiceState(HostedServiceState.Running);
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        _logger.LogInformation("Stopping services...");
        try
        {
            await ChangeServiceState(HostedServiceState.Stopping);

            // in reverse order as started
            foreach (IStartableService service in _startedServices.AsEnumerable().Reverse())
            {
                await service.StopAsync(cancellationToken).ConfigureAwait(false);
            }

            // Stopped is set directly, without publishing an event. If any StopAsync throws, the
            // remaining services are not stopped, the error is only logged, and the state stays
            // Stopping.
            _state = HostedServiceState.Stopped;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error during stopping services");
        }
    }

    private Task ChangeServiceState(HostedServiceState state)
    {
        if (_state == state)
        {
            return Task.CompletedTask;
        }

        _state = state;

        // Returns the publish task itself, so a caller that awaits the state change waits for
        // Publish to complete.
        return _ipcEvents.Publish(new DesktopClientServiceStateChangedEventArgs {HostedServiceState = _state});
    }

    public HostedServiceState GetState()
    {
        return _state;
    }
}
