/*
 * Maintains one named-pipe connection to a local server in a background loop. The loop creates a
 * client stream, waits to connect, raises Connected, and reads messages with StringStream until
 * the pipe ends or errors. It then clears the stream, raises Disconnected and starts over, until
 * Disconnect cancels it. Connection events and received messages fire on that loop's task.
 * SendAsync can be called from any thread and writes under an async lock. _pipeLock guards the
 * _pipe reference shared by IsConnected and the loop.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Ipc.Common;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Ipc.Common.Streams;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Nito.AsyncEx;

namespace DesktopClient.Ipc.Client.NamedPipes;

internal sealed class NamedPipeClient : IClient, IDisposable
{
    private readonly ILogger _logger;
    private readonly NamedPipeClientOptions _options;
    private readonly CancellationTokenSource _cancellationTokenSource = new();
    private readonly object _pipeLock = new();
    private NamedPipeClientStream? _pipe;

    public event EventHandler? Connected;
    public event EventHandler? Disconnected;

    public event EventHandler<IMessage>? MessageReceived;
    /// <summary>
    /// True only while a stream is assigned and the stream itself reports a live connection.
    /// </summary>
    public bool IsConnected { get { lock (_pipeLock) return _pipe != null && _pipe.IsConnected; } }
    /// <summary>
    /// Serializes writes so concurrent SendAsync calls cannot interleave their bytes on the pipe.
    /// </summary>
    public AsyncLock _writeLock { get; } = new();

    public NamedPipeClient(
        ILogger<NamedPipeClient> logger,
        IOptions<NamedPipeClientOptions> options)
    {
        _logger = logger;
        _options = options.Value;
    }

    public void Connect()
    {
        // Returns at once; connecting and reading run on a pool task, so IsConnected stays false
        // until Connected is raised.
        Task.Run(async () => await RunPipe(_cancellationTokenSource.Token)).ConfigureAwait(false);
    }

    public void Disconnect()
    {
        // Cancels the token shared by ConnectAsync and the reads, which ends the loop.
        _cancellationTokenSource.Cancel();
    }

    private async Task RunPipe(CancellationToken ct)
    {
        while (!ct.IsCancellationRequested)
        {
            _logger.LogInformation("Connecting to pipe server...");

            // setup connection
            lock (_pipeLock)
            {
                // "." targets the local machine, and Identification lets the server learn the
                // client's identity without impersonating it. A new stream is made for each
                // attempt.
                _pipe = new NamedPipeClientStream(
                    ".",
                    _options.PipeName,
                    PipeDirection.InOut,
                    PipeOptions.Asynchronous,
                    System.Security.Principal.TokenImpersonationLevel.Identification);
            }

            try
            {
                // Waits with no time limit until the server accepts or the token is cancelled.
                await _pipe!.ConnectAsync(ct).ConfigureAwait(false);
                _logger.LogInformation("Connected to pipe server");

                Connected?.Invoke(this, EventArgs.Empty);
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the whole loop without raising Disconnected.
                break;
            }
            catch (Exception e)
            {
                _logger.LogWarning("Waiting for connection to server failed. | Error={Message}", e.Message);
                // Any other connect failure is logged and retried at once with a new stream, with
                // no delay between attempts.
                continue;
            }

            // Read loop until disconnect
            await ReadLoopAsync(_pipe!);
            
            // Cleanup
            lock (_pipeLock)
            {
                // Cleared before Disconnected is raised, so handlers already see IsConnected as
                // false.
                _pipe = null;
            }

            Disconnected?.Invoke(this, EventArgs.Empty);
        }
    }

    private async Task ReadLoopAsync(NamedPipeClientStream pipeStream)
    {
        while (true)
        {
            try
            {
                // A fresh StringStream wraps the same pipe for each message; a null result is
                // treated as the end of the connection.
                var message = await new StringStream(pipeStream).ReadAsync(_cancellationTokenSource.Token);
                if (message == null) break;

                // The sender passed is the pipe stream, not this client. Handlers run on the read
                // loop, so the next read waits for them.
                MessageReceived?.Invoke(pipeStream, message);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception e)
            {
                _logger.LogWarning("Error while reading pipe. | Error={Message}", e.Message);
                // Any read error ends this connection, after which RunPipe cleans up and
                // reconnects.
                break;
            }
        }
    }

    public async Task SendAsync(string message, Dictionary<string, object> metadata, CancellationToken cancellationToken = default)
    {
        using (await _writeLock.LockAsync(cancellationToken))
        {
            // Checked inside the lock, so a send queued behind another one still fails if the
            // connection dropped in the meantime.
            if (!IsConnected)
                throw new ClientIsNotConnectedException();

            await new StringStream(_pipe!).WriteAsync(message, metadata, cancellationToken).ConfigureAwait(false);
        }
    }

    public void Dispose()
    {
        _cancellationTokenSource.Dispose();
    }
}
