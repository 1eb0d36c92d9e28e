/*
 * Runs the LPR listener. It binds a dual-stack TCP listener, accepts clients in a background loop
 * and gives each client its own task, which reads one print job through Connection for the
 * JobManager. IsStarted tracks whether the accept loop is running, and StopAsync does nothing
 * while it is false. A port change in the monitored options stops the server, rebuilds the
 * listener on the new port and starts it again while holding an async lock.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Shared.Exceptions;
using DesktopClient.Shared.Network;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Sellerex.Async;
using Sellerex.Options;

namespace DesktopClient.Service.Jobs.Lpr;

internal class LprServer : IDisposable, IStartableService
{
    private const int LprPort = 515;
    private readonly JobManagerProvider _jobManagerProvider;
    private readonly ILogger _logger;
    private readonly IDisposable? _optionsChanged;
    /// <summary>
    /// Serializes option-change restarts so that two changes cannot interleave their stop and start
    /// steps.
    /// </summary>
    private readonly AsyncLock _lock = new();
    private CancellationTokenSource? _cancellationTokenSource;
    private TcpListener _listener;
    private ushort _port;
    private bool _disposedValue;

    public LprServer(ILogger<LprServer> logger, OptionsMonitorExtended<LprOptions> optionsMonitor, JobManagerProvider jobManagerProvider)
    {
        _jobManagerProvider = jobManagerProvider;
        _logger = logger;
        CreateListener(optionsMonitor.CurrentValue.Port);
        // The subscription is kept so that Dispose can unregister it.
        _optionsChanged = optionsMonitor.OnChange(o => OnOptionsChanged(o));
        // Makes legacy code pages available to Encoding.GetEncoding, which Connection uses to
        // decode control files.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
    }

    public bool IsStarted { get; set; }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void CreateListener(ushort port)
    {
        // IPv6Any with IPv6Only turned off gives a dual-stack socket, so IPv4 clients are accepted
        // on the same port.
        _listener = new TcpListener(new IPEndPoint(IPAddress.IPv6Any, port));
        _listener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
        _port = port;
    }

    private async Task OnOptionsChanged(LprOptions options)
    {
        // The lock is taken with the running token source's token, so this handler expects the
        // server to be started.
        using (await _lock.LockAsync(_cancellationTokenSource!.Token))
        {
            _logger.LogInformation("Lpr port settings changed. Restarting Lpr server...");
            await StopAsync(CancellationToken.None).ConfigureAwait(false);
            CreateListener(options.Port);
            await StartAsync(CancellationToken.None).ConfigureAwait(false);
        }
    }

    public Task StartAsync(CancellationToken ct)
    {
        _logger.LogInformation("Starting LPR server...");
        // A second start without a stop in between throws instead of binding again.
        if (IsStarted)
        {
            throw new InvalidOperationException("LPR LprServer is already running.");
        }

        try
        {
            _cancellationTokenSource = new CancellationTokenSource();
            // Start binds synchronously, so an occupied port raises a SocketException here and is
            // caught below rather than in the background loop.
            _listener.Start();
            _ = Task.Run(async () =>
            {
                // IsStarted turns true only once the background task runs, and the continuation
                // sets it back to false whenever the accept loop ends.
                IsStarted = true;
                await AcceptClientsAsync(_cancellationTokenSource!.Token).WithSocketExceptionHandler(_logger, default).ConfigureAwait(false);
            }, ct).ContinueWith(_ => IsStarted = false, TaskScheduler.Default).ConfigureAwait(false);
            _logger.LogInformation("LPR server started");
            return Task.FromResult(IsStarted);
        }
        catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
        {
            _logger.LogError("Lpr server cannot start, the port is already occupied by another server. | Port={Port}", _port);
            throw;
        }
        catch (SocketException ex)
        {
            var message = ex.SocketErrorCode.ToHumanMessage();
            _logger.LogError("LPR LprServer socket error | Error={Message} | Port={Port}", message, LprPort);

            throw;
        }
    }

    public Task StopAsync(CancellationToken ct)
    {
        _logger.LogInformation("Stopping LPR server...");
        if (!IsStarted)
        {
            return Task.CompletedTask;
        }

        // Cancelling the token and stopping the listener together make the pending accept fail,
        // which the accept loop treats as a stop.
        _cancellationTokenSource!.Cancel();
        _listener.Stop();
        IsStarted = false;
        _logger.LogInformation("LPR server stopped");
        _cancellationTokenSource.Dispose();
        _cancellationTokenSource = null;
        return Task.CompletedTask;
    }

    private async Task AcceptClientsAsync(CancellationToken ct)
    {
        // Cancellation, an aborted socket or a disposed listener ends the loop; an IOException
        // skips to the next accept; any other SocketException propagates out.
        while (!ct.IsCancellationRequested)
        {
            TcpClient client = null;
            try
            {
                client = await _listener.AcceptTcpClientAsync(ct).ConfigureAwait(false);
                _logger.LogDebug("LPR Connection accepted");
            }
            catch (SocketException ex)
            {
                if (ex.ErrorCode == (int)SocketError.OperationAborted)
                {
                    _logger.LogWarning("LPR server is being stopped, listener has been closed");
                    break;
                }

                throw;
            }
            catch (IOException ex)
            {
                _logger.LogWarning("Accepting lpr connection failed. | Error={Message}", ex.Message);
                continue;
            }
            catch (ObjectDisposedException)
            {
                _logger.LogWarning("LPR server is being stopped, listener has been closed");
                break;
            }
            catch (OperationCanceledException)
            {
                break;
            }

            // Each client runs on its own task, so a slow sender does not block further accepts,
            // and its failures are logged here without reaching the accept loop.
            _ = Task.Run(async () =>
            {
                try
                {
                    // Disposing the stream once the job is read closes the connection to the
                    // client.
                    using var connectionStream = client.GetStream();
                    // The JobManager is read from the provider separately for each connection.
                    var connection = new Connection(connectionStream, _jobManagerProvider.JobManager, _logger);
                    await connection.ReceiveJobAsync(ct);
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("Receiving file failed. | Error={Message}", ex.Message);
                }
            });
        }
    }

    /// <summary>
    /// Releases only the options subscription; the listener and the token source are handled by
    /// StopAsync.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _optionsChanged?.Dispose();
            }

            _disposedValue = true;
        }
    }
}
