/*
 * Mirrors the state of the hosted platform service inside the agent. The state is pulled over IPC
 * by InitializeAsync and after every IPC reconnect, and the service also pushes it through a
 * subscribed state-changed event. Both paths store it in PlatformState and raise
 * ServiceClientStateChanged. A failed pull sets Unknown without raising the event.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Ipc.Client;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Services;

namespace DesktopClient.Agent.Library.Providers;

public class ServiceClientStateProvider : IDisposable
{
    private readonly IDisposable _serviceStateChanged;
    private readonly IpcClient _ipcClient;
    private readonly ICallerProxy<IPlatformService> _platformServiceCallerProxy;
    private bool disposedValue;

    public event EventHandler<HostedServiceState> ServiceClientStateChanged;

    /// <summary>
    /// Stays Unknown until the first pull or push arrives.
    /// </summary>
    public HostedServiceState PlatformState { get; private set; } = HostedServiceState.Unknown;
    public bool IsStarted => PlatformState == HostedServiceState.Running;

    /// <summary>
    /// Any pending transition counts, including StopPending, so a service that is stopping also
    /// reports IsStarting as true.
    /// </summary>
    public bool IsStarting => PlatformState == HostedServiceState.StartPending
        || PlatformState == HostedServiceState.StopPending
        || PlatformState == HostedServiceState.ContinuePending;

    public ServiceClientStateProvider(IpcClient ipcClient, ICallerProxy<IPlatformService> platformServiceCallerProxy, ILocalSubscriberProxy ipcEvents)
    {
        _ipcClient = ipcClient;
        _platformServiceCallerProxy = platformServiceCallerProxy;
        _ipcClient.ClientConnected += OnIpcClientConnected;

        _serviceStateChanged = ipcEvents.Subscribe<DesktopClientServiceStateChangedEventArgs>(OnPlatformStateChanged);
    }

    public Task InitializeAsync() => RefreshPlatformStateAsync();

    private void OnPlatformStateChanged(DesktopClientServiceStateChangedEventArgs state)
    {
        PlatformState = state.HostedServiceState;
        ServiceClientStateChanged?.Invoke(this, PlatformState);
    }

    /// <summary>
    /// Async void is safe only because RefreshPlatformStateAsync catches every exception.
    /// </summary>
    private async void OnIpcClientConnected(object sender, EventArgs e)
    {
        await RefreshPlatformStateAsync();
    }

    private async Task RefreshPlatformStateAsync()
    {
        try
        {
            // The state is assigned before the event is raised, so handlers that read
            // PlatformState see the new value.
            PlatformState = await _platformServiceCallerProxy.CallAsync(x => x.GetState());
            ServiceClientStateChanged?.Invoke(this, PlatformState);
        }
        catch // Intentionally swallow all exceptions since this call can fail if serivce is not yet ready and its not critical
        {
            // No event is raised here, so subscribers keep the last state they were given while
            // PlatformState reads Unknown.
            PlatformState = HostedServiceState.Unknown;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            if (disposing)
            {
                // Unhooks the reconnect handler and ends the pushed-state subscription, so neither
                // path updates the state any more.
                _ipcClient.ClientConnected -= OnIpcClientConnected;
                _serviceStateChanged?.Dispose();
            }
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
