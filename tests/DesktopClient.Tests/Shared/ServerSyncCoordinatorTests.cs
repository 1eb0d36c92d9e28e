using DesktopClient.Shared.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Sellerex.Async;

namespace DesktopClient.Tests.Shared;

public class ServerSyncCoordinatorTests
{
    private sealed class Participant : IServerSyncParticipant
    {
        public TaskCompletionSource<HandleServerSynchronizationParams> Synchronized { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public event EventHandler<NeedsServerSyncEventArgs>? SynchronizationRequested;

        public void Request(bool immediate) => SynchronizationRequested?.Invoke(this, new NeedsServerSyncEventArgs(immediate));

        public Task HandleServerSynchronizationAsync(HandleServerSynchronizationParams p, CancellationToken ct)
        {
            Synchronized.TrySetResult(p);
            return Task.CompletedTask;
        }
    }

    private sealed class ConnectionInfoProvider : IPrintServerConnectionInfoProvider
    {
        public ConnectionInfo ConnectionInfo { get; set; } = new("127.0.0.1", 8443);
        public event EventHandler<ConnectionInfo>? ConnectionInfoChanged;
        public void Change(ConnectionInfo info) => ConnectionInfoChanged?.Invoke(this, ConnectionInfo = info);
        public void Dispose() { }
    }

    private static ServerSyncCoordinator Create(ConnectionInfoProvider provider) =>
        new(NullLogger<ServerSyncCoordinator>.Instance,
            Options.Create(new RandomDelayedOptions { MinRandom = TimeSpan.FromMilliseconds(1), MaxRandom = TimeSpan.FromMilliseconds(20) }),
            provider);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task ParticipantAskingForSyncIsSynchronized(bool immediate)
    {
        var coordinator = Create(new ConnectionInfoProvider());
        var participant = new Participant();
        coordinator.Add(participant);
        await coordinator.StartAsync(CancellationToken.None);

        participant.Request(immediate);

        var parameters = await participant.Synchronized.Task.WaitAsync(TimeSpan.FromSeconds(5));
        Assert.False(parameters.ServerAddressChanged);
        await coordinator.StopAsync(CancellationToken.None);
    }

    [Fact]
    public async Task AddressChangeSynchronizesEveryParticipantAndNothingRunsWhenStopped()
    {
        var provider = new ConnectionInfoProvider();
        var coordinator = Create(provider);
        var first = new Participant();
        var second = new Participant();
        coordinator.Add(first);
        coordinator.Add(second);

        first.Request(true);
        await coordinator.StartAsync(CancellationToken.None);
        provider.Change(new ConnectionInfo("127.0.0.2", 8443));

        Assert.True((await first.Synchronized.Task.WaitAsync(TimeSpan.FromSeconds(5))).ServerAddressChanged);
        Assert.True((await second.Synchronized.Task.WaitAsync(TimeSpan.FromSeconds(5))).ServerAddressChanged);

        await coordinator.StopAsync(CancellationToken.None);
        var late = new Participant();
        coordinator.Add(late);
        late.Request(true);
        provider.Change(new ConnectionInfo("127.0.0.3", 8443));
        await Task.Delay(50);
        Assert.False(late.Synchronized.Task.IsCompleted);
    }
}
