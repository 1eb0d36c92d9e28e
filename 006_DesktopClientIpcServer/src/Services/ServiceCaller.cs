/*
 * Routes service calls to connected pipe clients by user name, on top of the shared base-class
 * call logic. Start attaches to the server's connect and disconnect events, which keep a
 * user-name-to-client map under a lock. Each call looks up the client and hands it to the base
 * overload that takes the sender. Calls fail while the caller is stopped or when the name is
 * unknown.
 */
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Services;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace DesktopClient.Ipc.Server.Services;

internal class ServiceCaller : Common.Services.ServiceCaller, IServiceCaller
{
    private readonly NamedPipes.IServer _server;
    private readonly Dictionary<string, NamedPipes.IClient> _identifier2Clients = new();
    private readonly object _lock = new();
    private bool _running;

    public ServiceCaller(
        ILogger<ServiceCaller> logger,
        NamedPipes.IServer server,
        NamedPipeFactory pipeFactory,
        JsonSerializerSettings defaultJsonSerializerSettings) : base(logger, pipeFactory, defaultJsonSerializerSettings)
    {
        _server = server;
    }

    public void Start()
    {
        _running = true;

        _server.ClientConnected += OnClientConnected;
        _server.ClientDisconnected += OnClientDisconnected;
    }

    public void Stop()
    {
        _running = false;

        _server.ClientDisconnected -= OnClientDisconnected;
        _server.ClientConnected -= OnClientConnected;
    }

    private void OnClientConnected(object? sender, NamedPipes.IClient client)
    {
        lock (_lock)
        {
            // A second connection under the same user name replaces the first, so calls go to the
            // newest connection.
            _identifier2Clients[client.UserName] = client;
        }
    }

    private void OnClientDisconnected(object? sender, Guid clientGuid)
    {
        lock (_lock)
        {
            // Matched by Guid rather than user name. When an older connection closes after a newer
            // one replaced it, no entry has the old Guid, so the newer client stays.
            var pair = _identifier2Clients.FirstOrDefault(x => x.Value.Guid == clientGuid);
            // A default KeyValuePair has a null Key, which means no entry matched.
            if (pair.Key == null)
            {
                return;
            }

            _identifier2Clients.Remove(pair.Value.UserName);
        }
    }

    private IIpcSender GetClient(string clientName)
    {
        if (!_running)
        {
            throw new InvalidOperationException("Service caller is not running.");
        }

        lock (_lock)
        {
            if (!_identifier2Clients.TryGetValue(clientName, out var client))
            {
                throw new ClientNotFoundException(clientName);
            }

            return client;
        }
    }

    public Task<T> CallAsync<T>(
        string clientName,
        CallRequest request,
        TimeSpan timeout,
        CancellationToken ct = default)
    {
        return CallAsync<T>(GetClient(clientName), request, timeout, ct);
    }

    public Task CallAsync(
        string clientName,
        CallRequest request,
        TimeSpan timeout,
        CancellationToken ct = default)
    {
        // Untyped calls reuse the generic path with object as the result type, and the value is
        // not exposed.
        return CallAsync<object>(clientName, request, timeout, ct);
    }

    public Task<Stream> CallAsyncStream(
        string clientName,
        CallRequest request,
        TimeSpan timeout,
        CancellationToken ct)
    {
        return CallAsyncStream(GetClient(clientName), request, timeout, ct);
    }
}
