/*
 * Binds the request/response logic of the common ServiceCaller base to this process's single IPC
 * client. The async methods check the connection and pass the client to the base class. The
 * blocking Call overloads wait on those tasks, and the non-generic call is the generic one with
 * object as its result type.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx.Synchronous;
using Newtonsoft.Json;

namespace DesktopClient.Ipc.Client.Services;

public interface IServiceCaller
{
    T Call<T>(CallRequest request, TimeSpan timeout, CancellationToken ct);
    void Call(CallRequest request, TimeSpan timeout, CancellationToken ct);
    Task<T> CallAsync<T>(CallRequest request, TimeSpan timeout, CancellationToken ct);
    Task CallAsync(CallRequest request, TimeSpan timeout, CancellationToken ct);
    Task<Stream> CallAsyncStream(CallRequest request, TimeSpan timeout, CancellationToken ct);
}
    
internal class ServiceCaller : Common.Services.ServiceCaller, IServiceCaller
{
    private readonly IClient _ipcClient;

    public ServiceCaller(
        ILogger<ServiceCaller> logger,
        IClient client,
        NamedPipeFactory pipeFactory,
        JsonSerializerSettings jsonSerializerSettings) : base(logger, pipeFactory, jsonSerializerSettings)
    {
        _ipcClient = client;
    }

    public T Call<T>(CallRequest request, TimeSpan timeout, CancellationToken ct)
    {
        // WaitAndUnwrapException rethrows the task's own exception rather than an
        // AggregateException; the token is passed to both the call and the wait.
        return CallAsync<T>(request, timeout, ct).WaitAndUnwrapException(ct);
    }
    
    public void Call(
        CallRequest request,
        TimeSpan timeout,
        CancellationToken ct)
    {
        CallAsync(request, timeout, ct).WaitAndUnwrapException(ct);
    }
    
    public new Task<T> CallAsync<T>(
        CallRequest request,
        TimeSpan timeout,
        CancellationToken ct)
    {
        // The method is not async, so this exception reaches the caller directly instead of
        // through the returned task.
        if (!_ipcClient.IsConnected) throw new ClientIsNotConnectedException();
        
        return base.CallAsync<T>(_ipcClient, request, timeout, ct);
    }
    
    public Task CallAsync(
        CallRequest request,
        TimeSpan timeout,
        CancellationToken ct)
    {
        // Uses object as the result type and returns the task as a plain Task, so any returned
        // value is discarded.
        return CallAsync<object>(request, timeout, ct);
    }
    
    public new Task<Stream> CallAsyncStream(
        CallRequest request,
        TimeSpan timeout, 
        CancellationToken ct)
    {
        // Same synchronous connection check as CallAsync<T>.
        if (!_ipcClient.IsConnected) throw new ClientIsNotConnectedException();
        
        return base.CallAsyncStream(_ipcClient, request, timeout, ct);
    }
}
