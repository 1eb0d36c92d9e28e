/*
 * Answering side of the service protocol. After Initialize, each received message that carries
 * request metadata is handled on a thread-pool task. That task connects to the pipe named by the
 * requestId, resolves the named interface through the service provider, invokes the method by
 * reflection and writes the result back. Values go back as JSON with success metadata, and Stream
 * results go back as raw bytes. Failures inside the call are sent back as error responses rather
 * than thrown. Dispose unsubscribes and cancels binary writes still in progress.
 */
using System.IO.Pipes;
using System.Reflection;
using DesktopClient.Ipc.Common.Helpers;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Streams;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Sellerex.Extensions;
using IStream = DesktopClient.Ipc.Common.Streams.Stream;

namespace DesktopClient.Ipc.Common.Services;

public class ServiceManager : IDisposable
{
    private readonly ILogger _logger;
    private readonly IServiceProvider _serviceProvider;
    private readonly IMessageReceiver _messageReceiver;
    private readonly NamedPipeFactory _namedPipeFactory;
    private readonly JsonSerializerSettings _jsonSerializerSettings;
    private bool _disposedValue;
    /// <summary>
    /// Cancelled on Dispose; only binary response writes observe it.
    /// </summary>
    private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

    public ServiceManager(ILogger<ServiceManager> logger, IServiceProvider serviceProvider, IMessageReceiver messageReceiver, NamedPipeFactory namedPipeFactory, JsonSerializerSettings jsonSerializerSettings)
    {
        _logger = logger;
        _serviceProvider = serviceProvider;
        _messageReceiver = messageReceiver;
        _namedPipeFactory = namedPipeFactory;
        _jsonSerializerSettings = jsonSerializerSettings;
    }

    /// <summary>
    /// Must be called before any request is served, since the constructor subscribes to nothing.
    /// </summary>
    public void Initialize()
    {
        _messageReceiver.MessageReceived += OnMessageReceived;
    }

    private void OnMessageReceived(object? sender, IMessage e)
    {
        if (e.Metadata == null || e.Metadata.Count == 0)
        {
            // No metadata => no requestId to communicate on
            return;
        }

        if (MetadataHelper.ExtractMessageType(e.Metadata) != MessageType.Request)
        {
            // Ignore messages that are not service calls
            return;
        }

        // Work runs off the receiver's event thread. Any exception escaping ProcessAsync is logged
        // and dropped, not raised to the receiver.
        Task.Run(async () =>
        {
            try
            {
                await ProcessAsync(e);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while processing request. | Request={@Request}", e);
            }

        });
    }

    private async Task ProcessAsync(IMessage request)
    {
        _logger.LogTrace("ServiceManager started processing request. | Request={@Request}", request);

        // The pipe is connected before the request is inspected, so even error responses can reach
        // the waiting caller. If the connection fails, nothing is sent and the error is logged by
        // OnMessageReceived.
        var pipe = await CreateAndConnectToPipe(request).ConfigureAwait(false);
        try
        {
            // Throwing here, after connecting, closes the pipe without a response. The caller's
            // read then returns null and it raises ClientDisconnectedException.
            if (request is not StringMessage stringMessage)
            {
                throw new InvalidOperationException();
            }

            CallResponse callResponse;
            try
            {
                callResponse = await GetResponseAsync(stringMessage);
                _logger.LogTrace("Response received. | Response={@Response}", callResponse);
            }
            catch (Exception ex)
            {
                _logger.LogDebug(ex, "Processing request failed.");

                // The full exception text is sent back as the message. The code is kept only when
                // the caught exception is itself an IpcException. An exception thrown by a
                // synchronous method called through MethodInfo.Invoke arrives wrapped in
                // TargetInvocationException.
                callResponse = new ErrorResponse(
                    $"Error while processing request {ex}",
                    (ex as IpcException)?.ErrorCode
                );
            }

            try
            {
                // Stream data is sent as the request's own metadata followed by the raw bytes,
                // without success flags. The response stream is disposed once it has been copied.
                if (callResponse.Data is System.IO.Stream responseInnerStream)
                {
                    // Binary result
                    using (responseInnerStream)
                    {
                        var stream = new BinaryStream(pipe);
                        await stream.WriteAsync(responseInnerStream, request.Metadata, _cancellationTokenSource.Token).ConfigureAwait(false);
                        return;
                    }
                }

                // String result
                await new StringStream(pipe).WriteAsync(JsonConvert.SerializeObject(callResponse.Data, _jsonSerializerSettings), callResponse.ToMetadata()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Send failures are logged and not rethrown; the finally block still closes the
                // pipe.
                _logger.LogWarning(ex, "Error while sending response to the client. | Error={Message}", ex.Message);
            }
        }
        finally
        {
            // For binary replies, closing the pipe is what marks the end of the body for the
            // reader.
            pipe.Dispose();
        }
    }

    private async Task<NamedPipeClientStream> CreateAndConnectToPipe(IMessage request)
    {
        NamedPipeClientStream? pipe = null;

        try
        {
            // The requestId set by the caller is the name of the server pipe it is waiting on.
            pipe = _namedPipeFactory.CreateClientPipe((string)request.Metadata["requestId"], PipeDirection.Out);
            // Waits at most 1000 ms for the caller's pipe; on timeout it throws and no answer is
            // sent.
            await pipe.ConnectAsync(1000).ConfigureAwait(false);
            return pipe;
        }
        catch(Exception)
        {
            if (pipe != null)
            {
                await pipe.DisposeAsync();
            }

            throw;
        }
    }

    private async Task<CallResponse> GetResponseAsync(StringMessage message)
    {
        CallRequest? request;
        try
        {
            request = JsonConvert.DeserializeObject<CallRequest>(message.Message);
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "Error while deserialing request. | Message={Request} | Error={Message}", message.Message, ex.Message);

            return new ErrorResponse("Error while deserialing request");
        }

        // The interface is looked up by its serialized name. An unknown name, an unregistered
        // service or an unknown method each ends as an error response, not an exception.
        var iServiceType = TypeResolver.GetTypeByName(request.IServiceType);

        if (iServiceType == null)
        {
            _logger.LogWarning("Service interface couldn't be resolved to type. | FullName={FullName}", request.IServiceType);

            return new ErrorResponse("Service interface couldn't be resolved to type.");
        }

        object? service = _serviceProvider.GetService(iServiceType);

        if (service == null)
        {
            _logger.LogWarning("Service interface not found. | Type={Type}", iServiceType);

            return new ErrorResponse($"Service interface not found. | Type={iServiceType}");
        }

        // Only the method name is used, so parameter types and counts play no part in choosing
        // among overloads.
        var method = iServiceType.GetMethods().Find(x => x.Name == request.MethodName);
        if (method == null)
        {
            _logger.LogWarning("Method doesn't exist. | InterfaceType={Type} | MethodName={MethodName}", iServiceType, request.MethodName);

            return new ErrorResponse($"Method doesn't exist. | InterfaceType={iServiceType} | MethodName={request.MethodName}");
        }

        // Arguments are first converted to their declared parameter types. Exceptions from the
        // conversion or from the method itself reach ProcessAsync, which turns them into an
        // ErrorResponse.
        var response = method.Invoke(service, ParametersHelper.ConvertToTypedParameters(request.ParameterTypes, request.Parameters, _jsonSerializerSettings));

        if (response is Task task)
        {
            // Method is async
            await task.ConfigureAwait(false);

            // A Task<T> gives its value through its Result property. If the runtime task type has
            // no Result property, the data is null.
            return new SuccessResponse(response.GetType().GetProperty("Result")?.GetValue(response));
        }

        // Method is sync
        return new SuccessResponse(response);
    }

    /// <summary>
    /// Only the managed path does any work: unsubscribing stops new requests, and cancelling stops
    /// binary writes in progress. Repeat calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _messageReceiver.MessageReceived -= OnMessageReceived;

                _cancellationTokenSource.Cancel();
                _cancellationTokenSource.Dispose();
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
