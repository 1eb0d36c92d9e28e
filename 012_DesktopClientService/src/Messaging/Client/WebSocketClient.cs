/*
 * Keeps a secure WebSocket connection to the address supplied by a connection info provider and
 * reconnects with backoff until stopped. StartAsync launches a background Run loop that connects,
 * publishes the state over IPC, raises ClientConnected, and reads messages until the socket
 * closes, repeating while the state stays Started. Stop and restart cancel the loop token and wait
 * briefly for the stopped-loop event, and a connection info change triggers a restart. A
 * certificate validation failure is remembered until the next successful connect and is reported
 * through ConnectionStateInfo.
 */
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Service.Providers;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Nito.AsyncEx;
using Nito.Disposables;
using Newtonsoft.Json;
using Polly;
using System;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Async;
using Sellerex.Extensions;

namespace DesktopClient.Service.Messaging.Client
{
    /// <summary>
    /// The options monitor's CurrentValue is read at each connect attempt, so changes take effect
    /// on the next attempt and not on an open socket.
    /// </summary>
    internal class WebSocketClientOptions
    {
        public TimeSpan KeepAliveInterval { get; set; } = TimeSpan.FromSeconds(30);
        public bool ValidateCertificate { get; set; }
        public TimeSpan ConnectionTimeout { get; set; } = TimeSpan.FromSeconds(10);
    }

    internal class WebSocketClient : IPrintServerWebSocketClient, ICentralServerWebSocketClient
    {
        private readonly Newtonsoft.Json.JsonSerializerSettings _jsonSerializerSettings;
        private readonly object _lock = new();

        /// <summary>
        /// This is null when no certificate failure has been seen since the last successful
        /// connect. A non-null value makes ConnectionStateInfo report CertificateValidationFailed.
        /// </summary>
        private CertificateValidationFailedInfo? _lastCertificateValidationFailed;


        private readonly ILogger _logger;
        private readonly IConnectionInfoProvider _connectionInfoProvider;
        private readonly IOptionsMonitor<WebSocketClientOptions> _options;
        private readonly CertificateValidator _certificateValidator;
        
        private ClientWebSocket? _socket;
        private CancellationTokenSource? _loopCancellationTokenSource;

        /// <summary>
        /// Only StopAsync cancels this. RestartAsync checks it after stopping, so a stop that
        /// arrives during a restart keeps the loop from starting again.
        /// </summary>
        private CancellationTokenSource? _reconfiguringCancellationTokenSource;
        private State _state = State.Stopped;
        /// <summary>
        /// Cancelling this ends the current retry wait early. TryToConnectToServer then replaces it
        /// with a fresh source.
        /// </summary>
        private CancellationTokenSource? _forceReconnectCancellationTokenSource;
        /// <summary>
        /// Run sets this when it exits. StopInternally waits on it, up to 5 s, to know the loop has
        /// finished after a graceful close.
        /// </summary>
        private readonly AsyncManualResetEvent _stoppedLoopEvent = new();
        /// <summary>
        /// This is set after each successful connect and reset whenever a connection attempt or
        /// session ends, so WaitForConnectedState completes only while connected.
        /// </summary>
        private readonly AsyncManualResetEvent _clientConnectedEvent = new ();

        public event EventHandler? ClientConnected;
        public event EventHandler? ClientDisconnected;
        public event EventHandler<IMessage>? MessageReceived;
        private readonly DesktopClient.Shared.Services.ILocalPublisher _ipcEvents;

        public event AsyncEventHandler? ClientStopping;

        /// <summary>
        /// A null socket, or a socket in any state other than Open, counts as not connected.
        /// </summary>
        public bool IsConnected => _socket is {State: WebSocketState.Open};
        public WebSocketClientReference Reference { get; }

        /// <summary>
        /// The URI is built on each access from the provider's current address and port, with the
        /// path platform/messages, so it follows connection info changes without a cache.
        /// </summary>
        private Uri _webSocketUri
        {
            get { 
                return new UriBuilder("wss", _connectionInfoProvider.ConnectionInfo.Address, _connectionInfoProvider.ConnectionInfo.Port, "platform/messages").Uri;
            }
        }

        public WebSocketClient(
            ILogger<WebSocketClient> logger,
            IConnectionInfoProvider connectionInfoProvider,
            IOptionsMonitor<WebSocketClientOptions> options,
            DesktopClient.Shared.Services.ILocalPublisher ipcEvents,
            CertificateValidator certificateValidator,
            Newtonsoft.Json.JsonSerializerSettings jsonSerializerSettings,
            WebSocketClientReference reference)
        {
            _logger = logger;
            _connectionInfoProvider = connectionInfoProvider;
            _options = options;
            _certificateValidator = certificateValidator;
            _jsonSerializerSettings = jsonSerializerSettings;
            Reference = reference;
            _certificateValidator.CertificateValidationFailed += OnCertificateFailed;
            _ipcEvents = ipcEvents;
        }

        /// <summary>
        /// This is an async void event handler, so every exception is caught here, because none may
        /// escape to the caller.
        /// </summary>
        private async void OnCertificateFailed(object? sender, CertificateValidationFailedEventArgs e)
        {
            try
            {
                bool isNewFailure;
                lock (_lock)
                {
                    // Only the first failure since the last successful connect counts as new.
                    // Later failures just replace the stored details.
                    isNewFailure = _lastCertificateValidationFailed == null;

                    // The failure is stamped with the address being connected to, so status
                    // consumers can show which server's certificate was rejected.
                    e.CertificateValidationFailed.Address = _webSocketUri;
                    _lastCertificateValidationFailed = e.CertificateValidationFailed;
                    
                }
                // Emit event only if there was no previous failure, to avoid spamming events during reconfiguration
                if(isNewFailure)
                {
                    await OnClientStateChanged().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Handling certificate validation failure failed. | Reference={Reference} | Error={Message}", Reference, ex.Message);

            }
            
            
        }

        public Task StartAsync()
        {
            // Starting under the lock keeps the field resets and the loop launch from interleaving
            // with the start inside RestartAsync.
            lock (_lock)
            {
                StartInternally();
                // This subscription is made after the loop starts, so from then on every
                // connection info change triggers RestartAsync.
                _connectionInfoProvider.ConnectionInfoChanged += OnConnectionInfoChanged;
            }
            return Task.CompletedTask;
        }
        /// <summary>
        /// The callers in this class hold _lock. Fresh token sources are created on every start
        /// because the stop paths cancel and dispose the previous ones.
        /// </summary>
        public void StartInternally()
        {
            // The event is reset before the loop starts, so a later stop waits for this loop and
            // not for an earlier one that already set it.
            _stoppedLoopEvent.Reset();
            _loopCancellationTokenSource = new CancellationTokenSource();
            _reconfiguringCancellationTokenSource = new CancellationTokenSource();
            _forceReconnectCancellationTokenSource = new CancellationTokenSource();
            // The state must be Started before Run begins, because Run leaves its while loop as
            // soon as the state is anything else.
            _state = State.Started;
            // The loop is not awaited. Its lifetime is governed by the loop token and _state.
            _ = Task.Run(() => Run(_loopCancellationTokenSource.Token)).ConfigureAwait(false);
        }

        private void OnConnectionInfoChanged(object? sender, ConnectionInfo e)
        {
            _logger.LogInformation("Connection info changed. Restarting websocket client... | Reference={Reference}", Reference);
            // The restart runs on the thread pool, so raising the provider's event does not wait
            // for the whole stop and start cycle.
            _ = Task.Run(() => RestartAsync(CancellationToken.None)).ConfigureAwait(false);
        }

        public async Task RestartAsync(CancellationToken ct)
        {
            // Setting Restarting first makes Run leave its loop after the current session instead
            // of reconnecting.
            _state = State.Restarting;

            await StopInternally(ct).ConfigureAwait(false);
            lock (_lock)
            {
                // StopAsync sets Stopping and cancels the reconfiguring source. Either sign means
                // a stop arrived during the restart, so the client stays down.
                if (_state == State.Stopping || _reconfiguringCancellationTokenSource!.IsCancellationRequested)
                {
                    _logger.LogInformation("Reconfiguring client stopped. WebSocket stopping requested. | Reference={Reference}", Reference);
                    return;
                }
                StartInternally();
            }
        }

        public async Task StopAsync(CancellationToken ct)
        {
            // A repeated call returns at once. This includes the central client when it was never
            // started, since the initial state is Stopped.
            if (_state == State.Stopped || _state == State.Stopping)
            {
                return;
            }

            _state = State.Stopping;
            // The reconfiguring source is cancelled before stopping, so a RestartAsync already in
            // progress sees it and does not start the loop again.
            await _reconfiguringCancellationTokenSource!.CancelAsync();

            // The handler is unsubscribed before the stop, so no new connection info change can
            // begin a restart.
            _connectionInfoProvider.ConnectionInfoChanged -= OnConnectionInfoChanged;
            await StopInternally(ct);


            _state = State.Stopped;
            // The token sources are disposed only after StopInternally has cancelled the loop
            // token. The next StartInternally creates new ones.
            _loopCancellationTokenSource!.Dispose();
            _reconfiguringCancellationTokenSource.Dispose();
            _forceReconnectCancellationTokenSource!.Dispose();
        }

        /// <summary>
        /// The method has two paths. Without an open socket it only cancels the loop token. With an
        /// open socket it raises ClientStopping, sends a close frame, waits for Run to signal that
        /// it ended, and then cancels the token in either case.
        /// </summary>
        private async Task StopInternally(CancellationToken ct)
        {
            if (_socket == null || _socket.State != WebSocketState.Open)
            {
                await _loopCancellationTokenSource!.CancelAsync().ConfigureAwait(false);
                return;
            }

            _logger.LogInformation("Stopping WebSocket client... | Reference={Reference}", Reference);
            if (ClientStopping != null)
            {
                await ClientStopping.InvokeAsync(this, EventArgs.Empty).ConfigureAwait(false);
            }

            // The graceful wait is capped at 5 s and is linked with the caller's token, so
            // whichever fires first ends it.
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeout.Token, ct);
            try
            {

                // The close frame makes the server answer with its own Close message. ReceiveLoop
                // then returns, and Run exits because the state is no longer Started.
                await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, linkedCts.Token)
                    .ConfigureAwait(false);
                await _stoppedLoopEvent.WaitAsync(linkedCts.Token).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // A timeout or socket error is only logged. The loop token is still cancelled
                // below, which forces Run out.
                _logger.LogDebug("Graceful stopping WebSocket client failed. | Reference={Reference} | Error={Message}",
                    Reference, ex.Message);
            }

            await _loopCancellationTokenSource!.CancelAsync().ConfigureAwait(false);
            _logger.LogInformation("WebSocket client stopped. | Reference={Reference}", Reference);
        }


        /// <summary>
        /// Each pass of the loop is one connection lifetime: connect with retries, publish the
        /// state, receive until the socket closes, then publish the disconnected state.
        /// Cancellation closes the socket if needed and leaves the loop. Any other exception is
        /// logged, and the loop tries again while the state is still Started.
        /// </summary>
        private async Task Run(CancellationToken ct)
        {
            while (_state is State.Started)
            {
                try
                {
                    ct.ThrowIfCancellationRequested();
                    _logger.LogInformation("Connecting to WebSocket server... | Reference={Reference}", Reference);
                    await TryToConnectToServer(ct).ConfigureAwait(false);
                    _logger.LogInformation("WebSocket client connected. | Reference={Reference}", Reference);
                    await OnClientStateChanged().ConfigureAwait(false);
                    ClientConnected?.Invoke(this, EventArgs.Empty);
                    await ReceiveLoop(ct).ConfigureAwait(false);
                    // A disconnect is logged as a warning only when a stop or restart did not
                    // cause it.
                    if(_state is State.Started)
                    {
                        _logger.LogWarning("WebSocket client disconnected. | Reference={Reference}", Reference);
                    }
                }
                catch (OperationCanceledException)
                {
                    // CloseStatus has no value until a close handshake has finished. The socket is
                    // then closed with an uncancellable token so the close can complete.
                    if (_socket != null && !_socket.CloseStatus.HasValue)
                    {
                        try
                        {
                            await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        }
                        catch (Exception ex)
                        {
                            _logger.LogDebug("Closing WebSocket client failed. | Reference={Reference} | Error={Message}", Reference, ex.Message);
                        }
                    }
                    break;
                }
                catch (Exception ex)
                {
                    _logger.LogWarning("WebSocket client connection failed. | Reference={Reference} | Error={Message}", Reference, ex.Message);
                }
                finally
                {
                    // The event is reset on every exit path, so WaitForConnectedState callers
                    // block again until the next connect.
                    _clientConnectedEvent.Reset();
                }
                // This is reached after a normal disconnect or a failed attempt. It is skipped
                // after cancellation, because the break has already left the loop.
                await OnClientStateChanged().ConfigureAwait(false);
                ClientDisconnected?.Invoke(this, EventArgs.Empty);
            }
            // Setting the event tells StopInternally that the loop has ended.
            _stoppedLoopEvent.Set();
        }

        /// <summary>
        /// The method retries until a connection succeeds. If ForceReconnect cancels the force
        /// token during a wait, the cancellation is caught, the source is replaced and the retry
        /// sequence begins again, skipping the rest of the wait. Cancellation that does not come
        /// from the force token propagates to Run.
        /// </summary>
        private async Task TryToConnectToServer(CancellationToken ct)
        {
            while (true)
            {
                // The token is captured for each attempt, so the filter below tests the token that
                // was handed to the policy and not its replacement.
                var forceCancellationToken = _forceReconnectCancellationTokenSource!.Token;

                try
                {
                    await RetryConnectionPolicy(ct.CombineWith(forceCancellationToken).Token).ConfigureAwait(false);
                    // The event is set only after the policy returns, which means ConnectToServer
                    // succeeded.
                    _clientConnectedEvent.Set();
                }
                catch (OperationCanceledException) when (forceCancellationToken.IsCancellationRequested)
                {
                    _forceReconnectCancellationTokenSource.Dispose();
                    _forceReconnectCancellationTokenSource = new CancellationTokenSource();
                    _logger.LogInformation("Requested force reconnect to WebSocket client. Waiting period skipped. | Reference={Reference}", Reference);
                    continue;
                }
                break;
            }
        }

        /// <summary>
        /// A new ClientWebSocket is created for each attempt because a socket cannot be connected
        /// again once ConnectAsync has been called on it.
        /// </summary>
        private async Task ConnectToServer(CancellationToken ct)
        {
            if(_connectionInfoProvider.ConnectionInfo == null)
            {
                // Throwing here counts as a failed attempt, so the retry policy keeps waiting
                // until connection info is available.
                throw new InvalidOperationException("Connection info is not available");
            }

            _socket = new ClientWebSocket();
            // TLS certificate checks go to the shared validator. OnCertificateFailed handles that
            // validator's CertificateValidationFailed event.
            _socket.Options.RemoteCertificateValidationCallback =
                _certificateValidator.CertificateCallback;
            _socket.Options.KeepAliveInterval = _options.CurrentValue.KeepAliveInterval;

            // For example, with the default 10 s timeout, a server that never answers cancels the
            // attempt after 10 s, and the retry callback logs it as a timeout.
            using var timeout = new CancellationTokenSource(_options.CurrentValue.ConnectionTimeout);
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, timeout.Token);

            _logger.LogDebug("Connecting to the WebSocket server... | Address={Address}", _webSocketUri);

            await _socket.ConnectAsync(_webSocketUri, linkedCts.Token).ConfigureAwait(false);

            lock (_lock)
            {
                // reset certificate failures after successful connection, as we are connected to the right server
                _lastCertificateValidationFailed = null;
            }

        }

        private Task RetryConnectionPolicy(CancellationToken ct)
        {
            // Every exception is retried while ct is not cancelled, with waits taken from the
            // named retry strategy. Once ct is cancelled, the exception passes through to
            // TryToConnectToServer.
            return Policy.Handle<Exception>(ex => !ct.IsCancellationRequested)
                .WaitAndRetryForeverAsync(WellKnownRetryStrategies.ExponentialBackoffWithJitterMax30Sec,
                    (exception, timeout) =>
                    {
                        // The delay is rounded to whole seconds, so 12.6 s is logged as 13. An
                        // OperationCanceledException here can only come from the connection
                        // timeout, because the policy handles exceptions only while ct is
                        // uncancelled.
                        _logger.LogWarning("Connecting WebSocket client failed. Reconnection retry in {TotalSeconds} s. | Reference={Reference} | Error={Message}",
                            Math.Round(timeout.TotalSeconds, 0),
                            Reference,
                            exception is OperationCanceledException ? "Connection request timed out." : exception.Message);
                    })
                .ExecuteAsync(ConnectToServer, ct);
        }

        /// <summary>
        /// Whole messages are read until the server sends Close. Each payload is deserialized and
        /// dispatched on the thread pool, so MessageReceived handlers do not hold up reading.
        /// </summary>
        private async Task ReceiveLoop(CancellationToken ct)
        {
            while (true)
            {
                var (messageType, payload) = await ReadMessage(ct);
                if (messageType == WebSocketMessageType.Close)
                {
                    // If the server started the close, it is answered here so the handshake
                    // completes. If StopInternally started it, the socket is no longer in
                    // CloseReceived and nothing is sent.
                    if (_socket!.State == WebSocketState.CloseReceived)
                    {
                        await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, ct);
                    }

                    break;
                }

                _ = Task.Run(() =>
                {
                    try
                    {
                        // A parse failure or a handler exception is only logged together with the
                        // payload, so one bad message does not end the receive loop.
                        var message = JsonConvert.DeserializeObject<IMessage>(payload, _jsonSerializerSettings);
                        MessageReceived?.Invoke(this, message!);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogWarning(ex, "Processing WebSocket message failed. | Error={Message} | Payload={Payload}", ex.Message, payload);
                    }
                }, ct);
            }
        }

        /// <summary>
        /// Reads of at most 4096 bytes are collected into a stream until EndOfMessage. For example,
        /// a 10000-byte message may arrive as 4096, 4096 and 1808 bytes. The message type returned
        /// is the one from the last read.
        /// </summary>
        private async Task<(WebSocketMessageType messageType, string payload)> ReadMessage(CancellationToken ct)
        {
            var buffer = new ArraySegment<byte>(new byte[4096]);
            using var memoryStream = new MemoryStream();
            WebSocketReceiveResult result;
            do
            {
                result = await _socket!.ReceiveAsync(buffer, ct).ConfigureAwait(false);

                await memoryStream.WriteAsync(buffer.Array!, buffer.Offset, result.Count, ct).ConfigureAwait(false);
            } while (!result.EndOfMessage);

            memoryStream.Position = 0;

            // GetBuffer returns the backing array, which can be longer than the data, so only
            // Length bytes are decoded as UTF-8.
            return (result.MessageType, Encoding.UTF8.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length));
        }

        public Task SendAsync(IMessage message, CancellationToken ct = default)
        {
            // The message is serialized with the same settings used for receiving and sent as one
            // complete text message. This needs a socket created by an earlier connect attempt.
            var data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message, _jsonSerializerSettings));
            return _socket!.SendAsync(data, WebSocketMessageType.Text, true, ct);
        }

        public void ForceReconnect()
        {
            // While connected there is no wait to skip, so the call does nothing.
            if (IsConnected)
            {
                return;
            }
            _forceReconnectCancellationTokenSource!.Cancel();
        }


        /// <summary>
        /// Both Restarting and Stopping make Run leave its loop. Only Stopping also stops
        /// RestartAsync from starting the loop again.
        /// </summary>
        private enum State
        {
            Started,
            Stopping,
            Restarting,
            Stopped
        }

        /// <summary>
        /// Connected takes precedence. Otherwise a remembered certificate failure reports
        /// CertificateValidationFailed with its details, and without one the state is Connecting.
        /// </summary>
        public DesktopClient.Shared.Services.ConnectionStateInfo ConnectionStateInfo()
        {
            if (IsConnected)
            {
                return new DesktopClient.Shared.Services.ConnectionStateInfo { ConnectionState = DesktopClient.Shared.Services.ConnectionStateInfo.State.Connected };
            }
            return new DesktopClient.Shared.Services.ConnectionStateInfo
            {
                ConnectionState = _lastCertificateValidationFailed == null ?
               DesktopClient.Shared.Services.ConnectionStateInfo.State.Connecting :
               DesktopClient.Shared.Services.ConnectionStateInfo.State.CertificateValidationFailed,
                CertificateValidationFailedInfo = _lastCertificateValidationFailed
            };
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so a failed IPC publish does not break the connect
        /// loop or the certificate handler.
        /// </summary>
        private async Task OnClientStateChanged()
        {
            try
            {
                await _ipcEvents.Publish(new WebSocketConnectionStateChanged(ConnectionStateInfo(), Reference));
            }
            catch (Exception ex)
            {
                _logger.LogError("Publishing WebSocketConnectionStateChanged message failed. | Error={Message}", ex.Message);
            }
        }


        /// <summary>
        /// This completes immediately while connected, because the event stays set until the
        /// connection ends.
        /// </summary>
        public Task WaitForConnectedState(CancellationToken ct)
        {
            return _clientConnectedEvent.WaitAsync(ct);
        }
    }
}
