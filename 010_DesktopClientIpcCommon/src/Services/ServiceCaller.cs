/*
 * Calling side of the service protocol. Each call opens its own server pipe and sends the request
 * through an IIpcSender with the pipe name as requestId. It then waits for the other side to
 * connect and write back one response. Derived classes use CallAsync for values decoded from JSON
 * and CallAsyncStream for raw binary results. A call ends early when the sender disconnects, the
 * caller cancels, or the timeout elapses.
 */
using System.IO.Pipes;
using DesktopClient.Ipc.Common.Helpers;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Streams;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using IStream = DesktopClient.Ipc.Common.Streams.Stream;
using BinaryStream = DesktopClient.Ipc.Common.Streams.BinaryStream;

namespace DesktopClient.Ipc.Common.Services;

public abstract class ServiceCaller
{
    private readonly ILogger _logger;
    private readonly NamedPipeFactory _pipeFactory;
    private readonly JsonSerializerSettings _jsonSerializerSettings;

    protected ServiceCaller(ILogger<ServiceCaller> logger, NamedPipeFactory pipeFactory, JsonSerializerSettings jsonSerializerSettings)
    {
        _logger = logger;
        _pipeFactory = pipeFactory;
        _jsonSerializerSettings = jsonSerializerSettings;
    }

    protected async Task<IMessage> SendRequest<T>(IIpcSender client, CallRequest request, TimeSpan timeout, CancellationToken ct) where T : IStream
    {
        _logger.LogTrace("Calling service. | Request={@Request}", request);

        // Cancelled by the sender's Disconnected event. The ObjectDisposedException catch covers
        // an event that arrives while this source is being disposed.
        using var clientDisconnectedCancellationSource = new CancellationTokenSource();
        var disconnectedHandler = new EventHandler((sender, e) =>
        {
            try
            {
                clientDisconnectedCancellationSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }
        });
        client.Disconnected += disconnectedHandler;

        using var timeoutCts = new CancellationTokenSource(timeout);
        // Disconnection, caller cancellation or the timeout each stop the send, the wait for a
        // connection and the read.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(clientDisconnectedCancellationSource.Token, ct, timeoutCts.Token);

        var pipeName = _pipeFactory.CreatePipeName();

        NamedPipeServerStream? pipeStream = null;

        try
        {
            // The server pipe must exist before the request goes out, so the responder can connect
            // as soon as it reads the request.
            pipeStream = _pipeFactory.CreateServerPipe(pipeName, PipeDirection.In);

            await client.SendAsync(JsonConvert.SerializeObject(request, _jsonSerializerSettings), new CallMetadata(pipeName), linkedCts.Token).ConfigureAwait(false);

            await pipeStream.WaitForConnectionAsync(linkedCts.Token).ConfigureAwait(false);

            IStream streamReader;
            // T only chooses the reader. StringStream reads a metadata frame plus text; any other
            // type reads a metadata frame followed by raw bytes.
            if (typeof(T).IsAssignableTo(typeof(StringStream)))
            {
                streamReader = new StringStream(pipeStream);
            }
            else
            {
                streamReader = new BinaryStream(pipeStream);
            }

            var result = await streamReader.ReadAsync(linkedCts.Token).ConfigureAwait(false);

            // Null means the pipe closed before any metadata arrived, which happens when the
            // responder connected but sent nothing.
            if (result == null)
            {
                throw new ClientDisconnectedException();
            }

            _logger.LogTrace("Service called successfully. | Response={@Response}", result);

            return result;
        }
        catch (Exception)
        {
            // On failure the pipe is released here and the exception is rethrown unchanged.
            if (pipeStream != null)
            {
                await pipeStream.DisposeAsync();
            }

            throw;
        }
        finally
        {
            client.Disconnected -= disconnectedHandler;

            // Only string replies are read completely inside this method, so only they have their
            // pipe disposed here. For binary replies, the returned message reads from this pipe
            // and the caller owns it.
            if (typeof(T).IsAssignableTo(typeof(StringStream)))
            {
                if (pipeStream != null)
                {
                    await pipeStream.DisposeAsync();
                }
            }
        }
    }

    /// <summary>
    /// Reads the reply as text and throws IpcException when the metadata reports failure. It then
    /// converts the data to T, and a value that can't be converted raises InvalidCastException.
    /// </summary>
    protected async Task<T?> CallAsync<T>(IIpcSender client, CallRequest request, TimeSpan timeout, CancellationToken ct)
    {
        var response = await this.SendRequest<StringStream>(client, request, timeout, ct);
        if (response is not StringMessage message)
        {
            throw new InvalidOperationException("Response is not StringMessage");
        }

        // The data is deserialized without a target type, so objects arrive as JObject and numbers
        // as Int64; DefaultValueConverter then maps them to T.
        var callResponse = CallResponse.FromMetadata(JsonConvert.DeserializeObject(message.Message, _jsonSerializerSettings), response.Metadata);

        callResponse.EnsureSuccessResult();

        if (!DefaultValueConverter.TryConvert(callResponse.Data, typeof(T), out var destValue, _jsonSerializerSettings))
        {
            throw new InvalidCastException();
        }

        return (T?)destValue;
    }

    /// <summary>
    /// Returns the pipe itself, just past the metadata frame. The caller reads the body until the
    /// responder closes its end, and must dispose the returned stream to release the pipe.
    /// </summary>
    protected async Task<System.IO.Stream> CallAsyncStream(IIpcSender client, CallRequest request, TimeSpan timeout, CancellationToken ct)
    {
        var response = await this.SendRequest<BinaryStream>(client, request, timeout, ct);
        if (response == null)
        {
            throw new ClientDisconnectedException();
        }

        if (response is StreamMessage message)
        {
            return message.Stream;
        }

        throw new InvalidOperationException("Response is not StreamMessage");
    }

}
