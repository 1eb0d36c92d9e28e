/*
 * Executes commands pushed by the print server connection and returns their results to it.
 * StartAsync attaches to the client's events. Each connect, and each DataChanged from a hello data
 * provider, sends a Hello with client id, version, name, supported command names and merged extra
 * data. Each Cmd message is tracked while its executor runs with periodic keep-alives, and its
 * response is queued for a single sender loop that drains the queue while connected. All shared
 * state is guarded by _lock, and stopping or client shutdown waits for in-flight work for up to
 * two minutes.
 */
using DesktopClient.Service.Messaging.Client.HelloAdditionalDataProviders;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Models.Messages.Commands;
using static DesktopClient.Shared.Models.Messages.Hello;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Sellerex.Async;

namespace DesktopClient.Service.Messaging.Client;

internal class CommandClient : IStartableService
{
    private readonly ILogger<CommandClient> _logger;
    private readonly IClient _client;
    private readonly IEnumerable<IHelloAdditionalDataProvider> _helloAdditionalDataProviders;
    /// <summary>
    /// Maps each command name to its executor. The constructor throws InvalidOperationException on
    /// a duplicate name, so each name has exactly one handler.
    /// </summary>
    private readonly Dictionary<string, ICommand> _command2Executors = new();
    /// <summary>
    /// Built once in the constructor. Only AdditionalInfo is replaced, on each SendHello.
    /// </summary>
    private readonly HelloData _helloData;
    private readonly object _lock = new();
    /// <summary>
    /// Commands accepted but not yet finished. Together with _isSendingResults it decides whether
    /// WaitForPendingCommands keeps waiting.
    /// </summary>
    private readonly List<Command> _processingCommandList = new();
    /// <summary>
    /// Responses not yet sent. A failed send is re-enqueued at the back, so result order is not
    /// kept after a failure.
    /// </summary>
    private readonly Queue<CommandResponse> _pendingResults = new();
    /// <summary>
    /// True while one SendPendingResults loop owns the queue, so any second call returns at once
    /// instead of sending concurrently.
    /// </summary>
    private bool _isSendingResults;
    /// <summary>
    /// Set by StopAsync. Once true, OnMessageReceived drops new commands without replying.
    /// </summary>
    private bool _stopping;

    public CommandClient(ILogger<CommandClient> logger, IPrintServerWebSocketClient client, IHostnameProvider hostnameProvider, IOptions<AppOptions> appOptions, IEnumerable<ICommand> commandExecutors, IEnumerable<IHelloAdditionalDataProvider> helloAdditionalDataProviders)
    {
        _logger = logger;
        _client = client;
        _helloAdditionalDataProviders = helloAdditionalDataProviders;
        foreach (var commandExecutor in commandExecutors)
        {
            if (!_command2Executors.TryAdd(commandExecutor.CommandName, commandExecutor))
            {
                throw new InvalidOperationException($"There are multiple commands with the same command name {commandExecutor.CommandName}.");
            }
        }

        // The client name is lowercased with spaces removed, e.g. "Desktop Client" becomes
        // "desktopclient".
        _helloData = new HelloData
        {
            ClientId = hostnameProvider.Hostname(),
            ClientVersion = appOptions.Value.Version.ToString(),
            ClientName = appOptions.Value.AppName.ToLower().Replace(" ", ""),
            SupportedCommands = commandExecutors.Select(x => x.CommandName).ToArray()
        };
    }

    public Task StartAsync(CancellationToken ct)
    {
        _client.MessageReceived += OnMessageReceived;
        _client.ClientConnected += OnClientConnected;
        _client.ClientStopping += OnClientStopping;
        foreach (var additionalDataProvider in _helloAdditionalDataProviders)
        {
            additionalDataProvider.DataChanged += OnHelloAdditionalDataChanged;
        }

        // If the client connected before the handler was attached, ClientConnected has already
        // fired, so the hello is sent here instead.
        if (_client.IsConnected)
        {
            OnClientConnected(null, EventArgs.Empty);
        }

        return Task.CompletedTask;
    }

    public async Task StopAsync(CancellationToken ct)
    {
        _stopping = true;
        _logger.LogInformation("Stopping Command client...");
        _client.MessageReceived -= OnMessageReceived;
        _client.ClientConnected -= OnClientConnected;
        _client.ClientStopping -= OnClientStopping;
        foreach (var additionalDataProvider in _helloAdditionalDataProviders)
        {
            additionalDataProvider.DataChanged -= OnHelloAdditionalDataChanged;
        }

        // Handlers are detached first, so no new commands arrive while the in-flight ones are
        // awaited.
        await WaitForPendingCommands(ct);
        _logger.LogInformation("Command client stopped.");
    }

    private void OnHelloAdditionalDataChanged(object? sender, EventArgs e)
    {
        Task.Run(SendHello).ConfigureAwait(false);
    }

    private Task OnClientStopping(object? sender, EventArgs args)
    {
        // Passes no caller token, so only the two-minute limit bounds how long client shutdown is
        // delayed.
        return WaitForPendingCommands(CancellationToken.None);
    }

    private async Task WaitForPendingCommands(CancellationToken ct)
    {
        lock (_lock)
        {
            // Fast path: nothing is running and no send loop is active, so return without logging
            // or creating timers.
            if (_processingCommandList.Count == 0 && !_isSendingResults)
            {
                return;
            }
        }

        _logger.LogInformation("There are pending commands waiting to be finished...");
        using var timeout = new CancellationTokenSource(TimeSpan.FromMinutes(2));
        // The wait ends when either the two-minute timeout or the caller's token fires. Until then
        // the list and sending flag are rechecked under the lock every 50 ms.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, ct);
        while (true)
        {
            if (linkedCts.IsCancellationRequested)
            {
                _logger.LogWarning("Waiting for finishing commands timed out.");
                return;
            }

            lock (_lock)
            {
                if (_processingCommandList.Count == 0 && !_isSendingResults)
                {
                    return;
                }
            }

            await Task.Delay(50, linkedCts.Token).ConfigureAwait(false);
        }
    }

    private void OnClientConnected(object? sender, EventArgs e)
    {
        Task.Run(SendHello).ConfigureAwait(false);
    }

    private void OnMessageReceived(object? sender, IMessage message)
    {
        switch (message.OpCode)
        {
            case OpCode.Cmd:
                var command = message as Command;
                // Checking _stopping and adding to the list under one lock means a command is
                // either dropped or visible to WaitForPendingCommands.
                lock (_lock)
                {
                    if (_stopping)
                    {
                        return;
                    }

                    _processingCommandList.Add(command);
                }

                // Not awaited, so the receive handler returns at once. The command stays in the
                // processing list until OnCommandReceived removes it.
                _ = OnCommandReceived(command);
                break;
        }
    }

    private async Task OnCommandReceived(Command command)
    {
        // An unknown command type is removed from tracking and answered with an Error response
        // directly, bypassing the result queue.
        if (!_command2Executors.TryGetValue(command.Data.Type, out var executor))
        {
            lock (_lock)
            {
                _processingCommandList.Remove(command);
            }

            await _client.SendAsync(new CommandResponse(command.RequestId, CommandResult.Error, $"Command is not supported. | Command={command.Data.Type}"));
            _logger.LogError("Command is not supported. | Command={Type}", command.Data.Type);
            return;
        }

        // Keep-alives fire at 40% of the command's KeepAliveTimeout seconds. For example, 10
        // seconds gives a 4000 ms interval, so keep-alives go out at 4 s and 8 s within each
        // 10-second window.
        using var keepAliveTimer = new System.Timers.Timer(TimeSpan.FromSeconds(command.Data.KeepAliveTimeout * 0.4).TotalMilliseconds);

        // Send errors are caught and logged because this async event handler has no caller to
        // observe them.
        keepAliveTimer.Elapsed += async (sender, e) =>
        {
            try
            {
                await _client.SendAsync(new KeepAliveCommand(command.RequestId)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogDebug("Sending keep alive command failed. | Error={Message}", ex.Message);
            }
        };

        keepAliveTimer.Start();

        CommandResponse? result;
        try
        {
            _logger.LogDebug("Command received. | Type={Type} | RequestId={RequestId}", command.Data.Type, command.RequestId);
            result = await executor.ExecuteCommand(command);
            _logger.LogDebug("Command finished sucessfully. | Type={Type} | RequestId={RequestId}", command.Data.Type, command.RequestId);
            // The executor's response is stamped with the incoming RequestId so the server can
            // match it to the command.
            result.RequestId = command.RequestId;
        }
        catch (Exception e)
        {
            // Any executor exception becomes an Error response carrying the exception message, so
            // a failing command is still answered.
            result = new CommandResponse(command.RequestId, CommandResult.Error, e.Message);
            _logger.LogDebug("Executing command failed. | Type={Type} | Error={Message}", command.Data.Type, e.Message);
        }
        finally
        {
            // Stopped in finally, so keep-alives end whether the executor succeeds or throws.
            keepAliveTimer.Stop();
        }

        lock (_lock)
        {
            _processingCommandList.Remove(command);
            // The result is queued rather than sent here, so every response goes through the
            // single sender loop.
            _pendingResults.Enqueue(result);
        }

        _ = SendPendingResults();
    }

    private async Task SendPendingResults()
    {
        lock (_lock)
        {
            if (_isSendingResults)
            {
                return;
            }

            _isSendingResults = true;
        }

        while (true)
        {
            CommandResponse result;
            lock (_lock)
            {
                // The loop ends when disconnected or the queue is empty, clearing the flag in the
                // same lock. Leftover results wait until SendHello on the next connection restarts
                // the loop.
                if (!_client.IsConnected || !_pendingResults.TryDequeue(out result))
                {
                    _isSendingResults = false;
                    break;
                }
            }

            try
            {
                await _client.SendAsync(result);
                _logger.LogInformation("Command result sent. | RequestId={RequestId}", result.RequestId);
            }
            catch (Exception e)
            {
                _logger.LogWarning("Sending command result failed. | RequestId={RequestId} | Error={Message}", result.RequestId, e.Message);
                lock (_lock)
                {
                    // The failed result goes to the back of the queue and the loop continues.
                    // While still connected, it is retried after the results queued ahead of it.
                    _pendingResults.Enqueue(result);
                }
            }
        }
    }

    private async Task SendHello()
    {
        if (!_client.IsConnected)
        {
            return;
        }

        // Rebuilt from every provider's current Data on each hello, so changes announced through
        // DataChanged reach the server.
        _helloData.AdditionalInfo = new JObject(_helloAdditionalDataProviders.Select(x => x.Data).ToArray());
        var hello = new Hello(_helloData)
        {
            RequestId = Guid.NewGuid().ToString()
        };
        try
        {
            await _client.SendAsync(hello);
            _logger.LogInformation("Hello sent | Hello={Hello}", JsonConvert.SerializeObject(_helloData));
        }
        catch (Exception e)
        {
            _logger.LogWarning("Sending hello failed. | Hello={Hello} | Error={Message}", JsonConvert.SerializeObject(_helloData), e.Message);
        }

        // Runs whether or not the hello send succeeded, flushing results that were queued while
        // disconnected.
        lock (_lock)
        {
            if (_pendingResults.Count > 0)
            {
                _ = SendPendingResults();
            }
        }
    }
}
