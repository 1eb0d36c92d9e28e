using DesktopClient.Ipc.Common;
using DesktopClient.Ipc.Common.Helpers;
using DesktopClient.Ipc.Common.Streams;
using DesktopClient.Ipc.Server;
using DesktopClient.Ipc.Server.NamedPipes;

namespace DesktopClient.Tests.Ipc;

/// <summary>
/// Agent end of one in-memory connection, in place of NamedPipeClient: frames with StringStream.
/// </summary>
internal sealed class MemoryAgentPipe(System.IO.Stream stream) : DesktopClient.Ipc.Client.IClient
{
    private readonly SemaphoreSlim _writeLock = new(1, 1);

    public event EventHandler? Connected;
    public event EventHandler? Disconnected;
    public event EventHandler<IMessage>? MessageReceived;

    public bool IsConnected { get; private set; }
    public int PublishesReceived { get; private set; }

    public void Connect()
    {
        IsConnected = true;
        Connected?.Invoke(this, EventArgs.Empty);
        _ = Task.Run(ReadLoopAsync);
    }

    public void Disconnect() => stream.Dispose();

    public async Task SendAsync(string message, Dictionary<string, object> metadata, CancellationToken ct = default)
    {
        await _writeLock.WaitAsync(ct);
        try { await new StringStream(stream).WriteAsync(message, metadata, ct); }
        finally { _writeLock.Release(); }
    }

    private async Task ReadLoopAsync()
    {
        while (await new StringStream(stream).ReadAsync(default) is { } message)
        {
            if (MetadataHelper.ExtractMessageType(message.Metadata) == MessageType.Publish) PublishesReceived++;
            MessageReceived?.Invoke(this, message);
        }

        IsConnected = false;
        Disconnected?.Invoke(this, EventArgs.Empty);
    }
}

/// <summary>
/// Service end of one in-memory connection, in place of NamedPipeServer and its Client: sets
/// Context.Current before each dispatch, as the pipe server's read loop does.
/// </summary>
internal sealed class MemoryServicePipe(System.IO.Stream stream) : IServer, IClient
{
    private readonly SemaphoreSlim _writeLock = new(1, 1);
    private readonly SemaphoreSlim _handled = new(0);

    public event EventHandler<IClient>? ClientConnected;
    public event EventHandler<Guid>? ClientDisconnected;
    public event EventHandler<IMessage>? MessageReceived;
    public event EventHandler? Disconnected;

    public Guid Guid { get; } = Guid.NewGuid();
    public string UserName => "alice";

    public Task StartAsync()
    {
        ClientConnected?.Invoke(this, this);
        _ = Task.Run(ReadLoopAsync);
        return Task.CompletedTask;
    }

    public Task StopAsync() => Task.CompletedTask;

    public async Task WaitHandledAsync(int count)
    {
        for (var i = 0; i < count; i++) await _handled.WaitAsync(TimeSpan.FromSeconds(10));
    }

    public Task SendAsync(Guid clientGuid, string message, Dictionary<string, object?> metadata, CancellationToken ct = default)
        => SendAsync(message, metadata!, ct);

    public async Task SendAsync(string message, Dictionary<string, object> metadata, CancellationToken ct = default)
    {
        await _writeLock.WaitAsync(ct);
        try { await new StringStream(stream).WriteAsync(message, metadata, ct); }
        finally { _writeLock.Release(); }
    }

    private async Task ReadLoopAsync()
    {
        while (await new StringStream(stream).ReadAsync(default) is { } message)
        {
            Context.Current = new Context { UserName = UserName, Guid = Guid };
            MessageReceived?.Invoke(this, message);
            _handled.Release();
        }

        Disconnected?.Invoke(this, EventArgs.Empty);
        ClientDisconnected?.Invoke(this, Guid);
    }
}
