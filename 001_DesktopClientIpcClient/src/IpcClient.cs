/*
 * Client-side entry point: Start initializes the service manager, then connects and re-raises the
 * client's connect and disconnect events with itself as sender. Stop detaches those handlers
 * before disconnecting, so the Disconnected that follows is not forwarded.
 */
using System;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Ipc.Common.Services;

namespace DesktopClient.Ipc.Client;

public class IpcClient
{
    private readonly IClient _client;
    private readonly ServiceManager _serviceManager;
    private readonly IServiceCaller _serviceCaller;
    public event EventHandler? ClientConnected;
    public event EventHandler? ClientDisconnected;
    public bool IsConnected => _client.IsConnected;

    public IpcClient(IClient client, ServiceManager serviceManager, IServiceCaller serviceCaller)
    {
        _client = client;
        _serviceManager = serviceManager;
        _serviceCaller = serviceCaller;
    }

    public void Start()
    {
        _serviceManager.Initialize();

        // Handlers are attached before Connect because connecting runs in the background, and
        // Connected may fire at any point after the call returns.
        _client.Connected += OnClientConnected;
        _client.Disconnected += OnClientDisconnected;
        _client.Connect();
    }

    private void OnClientConnected(object? sender, EventArgs e)
    {
        ClientConnected?.Invoke(this, EventArgs.Empty);
    }

    private void OnClientDisconnected(object? sender, EventArgs e)
    {
        ClientDisconnected?.Invoke(this, EventArgs.Empty);
    }

    public void Stop()
    {
        _client.Connected -= OnClientConnected;
        _client.Disconnected -= OnClientDisconnected;
        _client.Disconnect();
    }
}
