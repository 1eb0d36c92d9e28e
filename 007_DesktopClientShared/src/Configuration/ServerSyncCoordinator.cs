using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sellerex.Async;

namespace DesktopClient.Shared.Configuration;

/// <summary>
/// Runs the participants' server synchronization: a participant's own request after a random
/// delay (or at once when it asks for an immediate sync), and every participant at once when the
/// print server address changes. Requests arriving while one is pending join it.
/// </summary>
public class ServerSyncCoordinator : IStartableService, IDisposable
{
    private readonly ILogger<ServerSyncCoordinator> _logger;
    private readonly IOptions<RandomDelayedOptions> _options;
    private readonly IPrintServerConnectionInfoProvider _connectionInfoProvider;
    private readonly List<IServerSyncParticipant> _participants = new();
    private readonly HashSet<IServerSyncParticipant> _pending = new();
    private readonly object _lock = new();
    private CancellationTokenSource? _cts;

    public ServerSyncCoordinator(ILogger<ServerSyncCoordinator> logger, IOptions<RandomDelayedOptions> options,
        IPrintServerConnectionInfoProvider connectionInfoProvider)
    {
        _logger = logger;
        _options = options;
        _connectionInfoProvider = connectionInfoProvider;
    }

    public void Add(IServerSyncParticipant participant)
    {
        lock (_lock)
        {
            _participants.Add(participant);
        }

        participant.SynchronizationRequested += OnSynchronizationRequested;
    }

    public Task StartAsync(CancellationToken ct)
    {
        lock (_lock)
        {
            _cts = new CancellationTokenSource();
        }

        _connectionInfoProvider.ConnectionInfoChanged += OnConnectionInfoChanged;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken ct)
    {
        _connectionInfoProvider.ConnectionInfoChanged -= OnConnectionInfoChanged;

        lock (_lock)
        {
            _cts?.Cancel();
            _cts?.Dispose();
            _cts = null;
            _pending.Clear();
        }

        return Task.CompletedTask;
    }

    private void OnConnectionInfoChanged(object? sender, ConnectionInfo connectionInfo)
    {
        IServerSyncParticipant[] participants;
        CancellationToken ct;
        lock (_lock)
        {
            if (_cts is null) return;
            participants = _participants.ToArray();
            ct = _cts.Token;
        }

        _logger.LogInformation("Print server address changed, synchronizing all participants. | Address={Address}", connectionInfo);
        foreach (var participant in participants)
        {
            _ = SynchronizeAsync(participant, new HandleServerSynchronizationParams(true), ct);
        }
    }

    private void OnSynchronizationRequested(object? sender, NeedsServerSyncEventArgs e)
    {
        if (sender is not IServerSyncParticipant participant) return;

        CancellationToken ct;
        lock (_lock)
        {
            // Not started yet or stopped: nothing runs. A delayed request joins one already pending.
            if (_cts is null || (!e.ImmediateSync && !_pending.Add(participant))) return;
            ct = _cts.Token;
        }

        _ = e.ImmediateSync
            ? SynchronizeAsync(participant, new HandleServerSynchronizationParams(false), ct)
            : RunDelayedAsync(participant, RandomDelay(), ct);
    }

    private async Task RunDelayedAsync(IServerSyncParticipant participant, TimeSpan delay, CancellationToken ct)
    {
        try
        {
            _logger.LogDebug("Server synchronization scheduled. | Participant={Participant} | Delay={Delay}", participant.GetType().Name, delay);
            await Task.Delay(delay, ct).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            return;
        }
        finally
        {
            lock (_lock)
            {
                _pending.Remove(participant);
            }
        }

        await SynchronizeAsync(participant, new HandleServerSynchronizationParams(false), ct).ConfigureAwait(false);
    }

    private async Task SynchronizeAsync(IServerSyncParticipant participant, HandleServerSynchronizationParams parameters, CancellationToken ct)
    {
        try
        {
            await participant.HandleServerSynchronizationAsync(parameters, ct).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Server synchronization failed. | Participant={Participant} | Error={Message}", participant.GetType().Name, ex.Message);
        }
    }

    private TimeSpan RandomDelay()
    {
        var min = _options.Value.MinRandom;
        var max = _options.Value.MaxRandom;
        return max <= min ? min : min + TimeSpan.FromTicks(Random.Shared.NextInt64((max - min).Ticks));
    }

    public void Dispose()
    {
        StopAsync(CancellationToken.None);
    }
}
