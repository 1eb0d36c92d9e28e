/*
 * Accepts named pipe connections by keeping one pipe waiting for a client. A new listener starts
 * when the current one gets a client, through its own ClientConnected handler, or when waiting
 * fails. Each listener records its client, raises ClientConnected and reads messages until the
 * pipe closes. Running listener tasks are tracked under a lock, so StopAsync can cancel the shared
 * token and await them. Connected pipes are kept by Guid for SendAsync, which writes under each
 * pipe's write lock.
 */
using System.Collections.Concurrent;
using System.IO.Pipes;
using DesktopClient.Ipc.Common;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Ipc.Common.Streams;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Ipc.Server.NamedPipes;

internal sealed class NamedPipeServer : IServer, IMessageReceiver, IDisposable
{
    private readonly ILogger _logger;
    private readonly NamedPipeServerOptions _options;
    private readonly NamedPipeFactory _namedPipeFactory;
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly ConcurrentDictionary<Guid, PipeContext> _connectedClients = new();
    private readonly List<Task> _runningServers = [];
    private readonly object _lock = new();

    public event EventHandler<IClient>? ClientConnected;
    public event EventHandler<Guid>? ClientDisconnected;
    public event EventHandler<IMessage>? MessageReceived;

    public NamedPipeServer(
        ILogger<NamedPipeServer> logger,
        IOptions<NamedPipeServerOptions> options,
        NamedPipeFactory namedPipeFactory)
    {
        _logger = logger;
        _options = options.Value;
        _namedPipeFactory = namedPipeFactory;
    }

    public Task StartAsync()
    {
        // Each successful connection now spawns the next listener; StopAsync unsubscribes first so
        // no new listener starts during shutdown.
        ClientConnected += OnClientConnected;

        CreateNewServerThread();

        return Task.CompletedTask;
    }

    public async Task StopAsync()
    {
        ClientConnected -= OnClientConnected;

        await _cancellationTokenSource.CancelAsync();

        List<Task> runningServers;
        lock (_lock)
        {
            // Snapshot and clear under the lock, since finishing listeners remove themselves
            // through OnServerTaskFinished under the same lock.
            runningServers = _runningServers.ToList();
            _runningServers.Clear();
        }

        await Task.WhenAll(runningServers);
    }

    private void OnClientConnected(object? sender, IClient e)
    {
        CreateNewServerThread();
    }

    private void CreateNewServerThread()
    {
        lock (_lock)
        {
            var task = RunServerThreadAsync();
            // The continuation removes the task from _runningServers when it completes, whatever
            // its outcome.
            task.ContinueWith(OnServerTaskFinished, TaskScheduler.Default);

            _runningServers.Add(task);
        }
    }

    private void OnServerTaskFinished(Task task)
    {
        lock (_lock)
        {
            _runningServers.Remove(task);
        }
    }

    private async Task RunServerThreadAsync()
    {
        using var server = TryCreateServer();
        // If the pipe cannot be created, the error is already logged and this task ends without
        // starting another listener.
        if (server == null)
        {
            return;
        }

        var guid = Guid.NewGuid();

        NamedPipes.IClient client;
        try
        {
            await server.WaitForConnectionAsync(_cancellationTokenSource.Token);

            // The connecting client's identity as reported by the pipe becomes the UserName used
            // by subscriptions and by the service caller's lookup.
            var userName = server.GetImpersonationUserName();

            _logger.LogInformation(
                "Client connected | UserName={UserName}",
                userName);

            // Stored in _connectedClients before ClientConnected is raised, so handlers can send
            // to the new client at once.
            client = new Client(guid, this, userName);

            // Add to client dictionary
            _connectedClients[guid] = new(server, userName);

            // Notify
            ClientConnected?.Invoke(this, client);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(
                "Waiting for connecting to pipe failed. | Error={Message}",
                ex.Message);

            // A failed wait raises no ClientConnected, so the next listener is started here
            // instead; cancellation returns without one.
            CreateNewServerThread();
            return;
        }

        await ReadLoopAsync(server, client);

        _logger.LogInformation(
            "Client disconnected. | Guid={Guid} | UserName={UserName}",
            client.Guid,
            client.UserName);

        // Removed before ClientDisconnected is raised, so a send made while handling the
        // disconnect gets KeyNotFoundException.
        _connectedClients.TryRemove(guid, out var _);

        // Notify
        ClientDisconnected?.Invoke(client, client.Guid);
    }

    private NamedPipeServerStream? TryCreateServer()
    {
        try
        {
            return _namedPipeFactory.CreateServerPipe(
                _options.PipeName,
                PipeDirection.InOut,
                _options.MaxConnections);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex,
                "Failed to create server. | Error={Message}",
                ex.Message);

            return null;
        }
    }

    private async Task ReadLoopAsync(NamedPipeServerStream server, IClient client)
    {
        while (true)
        {
            try
            {
                // A fresh StringStream wraps the same pipe for each message; a null read ends the
                // loop.
                var stream = new StringStream(server);

                var message = await stream.ReadAsync(_cancellationTokenSource.Token);
                if (message == null)
                {
                    break;
                }

                // Set before MessageReceived, so handlers such as LocalMessagingClient.Subscribe
                // can read the sender's user name and Guid.
                Context.Current = new Context
                {
                    UserName = client.UserName,
                    Guid = client.Guid,
                };

                MessageReceived?.Invoke(client, message);
            }
            catch (Exception ex)
            {
                // Disconnection or cancellation ends the loop; other read errors are logged and
                // reading continues on the same pipe.
                if (!server.IsConnected || ex is OperationCanceledException)
                {
                    break;
                }

                _logger.LogError(ex,
                    "Reading message failed. | Error={Message}",
                    ex.Message);
            }
        }
    }

    public async Task SendAsync(Guid clientGuid, string message, Dictionary<string, object> metadata, CancellationToken ct = default)
    {
        if (!_connectedClients.TryGetValue(clientGuid, out var pipe))
        {
            throw new KeyNotFoundException("Client not found.");
        }

        var stream = new StringStream(pipe.Pipe);
        try
        {
            // The per-pipe AsyncLock keeps concurrent sends to one client from interleaving their
            // writes.
            using (await pipe.WriteLock.LockAsync(ct))
            {
                await stream.WriteAsync(message, metadata, ct);
            }
        }
        catch
        {
            // A failure on a closed pipe becomes ClientDisconnectedException carrying the Guid and
            // user name; any other failure is rethrown unchanged.
            if (!pipe.Pipe.IsConnected)
            {
                throw new ClientDisconnectedException(clientGuid, pipe.UserName);
            }

            throw;
        }
    }

    public void Dispose()
    {
        _cancellationTokenSource.Dispose();
    }
}
