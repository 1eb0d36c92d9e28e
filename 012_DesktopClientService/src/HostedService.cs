/*
 * Runs the platform service as the host's background work and hands host shutdown to it. If
 * starting the platform service throws, the error is logged, the process exit code is set to -1
 * and the host is asked to stop. A failed start therefore ends the process with a failure code
 * instead of leaving the host running idle.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Service.Startups;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Service;

internal class HostedService : BackgroundService
{
    private readonly ILogger _logger;
    private readonly PlatformService _platformService;
    private readonly IHostApplicationLifetime _applicationLifetime;

    public HostedService(
        ILogger<HostedService> logger,
        PlatformService platformService,
        IHostApplicationLifetime applicationLifetime)
    {
        _logger = logger;
        _platformService = platformService;
        _applicationLifetime = applicationLifetime;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        try
        {
            await _platformService.StartAsync(stoppingToken);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error starting platform service");
            Environment.ExitCode = -1;
            _applicationLifetime.StopApplication();
        }
    }

    public override Task StopAsync(CancellationToken cancellationToken)
    {
        return _platformService.StopAsync(cancellationToken);
    }
}
