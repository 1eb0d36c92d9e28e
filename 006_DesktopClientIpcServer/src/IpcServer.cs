/*
 * Starts and stops the IPC host as a startable service. On start it initializes the subscriber
 * proxy and service manager, attaches the service caller to pipe events, and then begins
 * listening. On stop it shuts the pipe server down before detaching the caller.
 */
using Microsoft.Extensions.Logging;
using Sellerex.Async;

namespace DesktopClient.Ipc.Server;

public class IpcServer : IStartableService
{
    private readonly ILogger _logger;
    private readonly NamedPipes.IServer _server;
    private readonly Common.Services.ServiceManager _serviceManager;
    private readonly Services.IServiceCaller _serviceCaller;
    private readonly Messaging.ISubscriberProxy _subscriberProxy;

    public IpcServer(
        ILogger<IpcServer> logger,
        NamedPipes.IServer server,
        Common.Services.ServiceManager serviceManager,
        Services.IServiceCaller serviceCaller,
        Messaging.ISubscriberProxy subscriberProxy)
    {
        _logger = logger;
        _server = server;
        _serviceManager = serviceManager;
        _serviceCaller = serviceCaller;
        _subscriberProxy = subscriberProxy;
    }

    public async Task StartAsync(CancellationToken ct)
    {
        _logger.LogInformation("Ipc server starting...");

        _subscriberProxy.Initialize();

        _serviceManager.Initialize();

        // Attached before the pipe server starts, so the caller's connect and disconnect handlers
        // are in place before the first client can connect.
        _serviceCaller.Start();

        await _server.StartAsync();

        _logger.LogInformation("Ipc server started.");
    }

    public async Task StopAsync(CancellationToken ct)
    {
        _logger.LogInformation("Ipc server stopping...");

        // Stopping the server first awaits the listener tasks, so disconnects raised as their read
        // loops end still reach the caller before it detaches.
        await _server.StopAsync();

        _serviceCaller.Stop();

        _logger.LogInformation("Ipc server stopped.");
    }
}
