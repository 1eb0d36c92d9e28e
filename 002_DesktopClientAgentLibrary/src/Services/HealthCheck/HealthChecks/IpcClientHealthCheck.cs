/*
 * Reports whether the IPC client is connected to the desktop client service. The client's connect
 * and disconnect events each raise HealthCheckInfoChanged with a state rebuilt from IsConnected at
 * that moment. Check computes the same state on demand and logs an error when the client is
 * disconnected.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Ipc.Client;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.HealthCheck.HealthChecks;

internal class IpcClientHealthCheck : IHealthCheck
{
    private readonly ILogger _logger;
    private readonly IpcClient _ipcClient;
    private readonly ITranslationProvider _translationProvider;

    public string Name => "DesktopClientService";
    public event EventHandler<HealthStateChangedEventArgs>? HealthCheckInfoChanged;

    /// <summary>
    /// A new result is built on each read from the current IsConnected value, not from which event
    /// fired.
    /// </summary>
    private HealthCheckInfo StateInfo
    {
        get
        {
            if (_ipcClient.IsConnected == false)
            {
                return new HealthCheckInfo
                {
                    HealthCheckState = HealthState.Error,
                    TranslatedError = _translationProvider.GetTranslation(
                        "HealthCheck.DesktopClientServiceIsNotRunning")
                };
            }

            return new HealthCheckInfo
            {
                HealthCheckState = HealthState.Healthy
            };
        }
    }

    public IpcClientHealthCheck(
        ILogger<IpcClientHealthCheck> logger,
        ITranslationProvider translationProvider,
        IpcClient ipcClient)
    {
        _translationProvider = translationProvider;
        _logger = logger;
        _ipcClient = ipcClient;
        // These handlers push each later connect or disconnect to subscribers.
        _ipcClient.ClientConnected += OnClientConnected;
        _ipcClient.ClientDisconnected += OnClientDisconnected;
    }

    private void OnClientDisconnected(object? sender, EventArgs e)
    {
        _logger.LogWarning("Service disconnected");
        HealthCheckInfoChanged?.Invoke(this, new HealthStateChangedEventArgs
        {
            State = StateInfo
        });
    }

    private void OnClientConnected(object? sender, EventArgs e)
    {
        // Both transitions log at warning level; only Check logs an error.
        _logger.LogWarning("Service connected");
        HealthCheckInfoChanged?.Invoke(this, new HealthStateChangedEventArgs
        {
            State = StateInfo
        });
    }

    public Task<HealthCheckInfo> Check()
    {
        if (_ipcClient.IsConnected == false)
        {
            _logger.LogError("Desktop client service is not running.");
        }

        return Task.FromResult(StateInfo);
    }
}
