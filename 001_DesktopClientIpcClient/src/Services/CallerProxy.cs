/*
 * Typed front end for remote calls on a service interface. Each method takes a lambda that calls
 * one member of T and hands it, with a DispatchProxy instance of T, to CallerHelper.GetRequest to
 * build a CallRequest. It then forwards that request, with the resolved timeout, to
 * IServiceCaller. Overloads differ only in the lambda's return shape, which picks the proxy's
 * generic argument and the IServiceCaller method used. Call variants block inside IServiceCaller,
 * the async ones return its task, and the stream variants yield a Stream.
 */
using System;
using System.IO;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Ipc.Common.Helpers;
using DesktopClient.Ipc.Common.Services;

namespace DesktopClient.Ipc.Client.Services;

/// <summary>
/// Overload resolution on the lambda's return type picks the variant: no value, a plain value,
/// Task, Task&lt;TResult&gt;, or Stream, synchronous or wrapped in a Task.
/// </summary>
public interface ICallerProxy<ServiceInterface>
{
    void Call(
        Expression<Action<ServiceInterface>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());

    TResult Call<TResult>(
        Expression<Func<ServiceInterface, TResult>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());

    Task CallAsync(
        Expression<Action<ServiceInterface>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());

    Task<TResult> CallAsync<TResult>(
        Expression<Func<ServiceInterface, TResult>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());

    Task CallAsync(
        Expression<Func<ServiceInterface, Task>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());

    Task<TResult> CallAsync<TResult>(
        Expression<Func<ServiceInterface, Task<TResult>>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());

    Task<Stream> CallAsyncStream(
        Expression<Func<ServiceInterface, Task<Stream>>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());

    Task<Stream> CallAsyncStream(
        Expression<Func<ServiceInterface, Stream>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new());
}

/// <summary>
/// Holds no per-call state: each call builds its own proxy and request, so one instance can serve
/// concurrent calls.
/// </summary>
internal class CallerProxy<T> : ICallerProxy<T>
{
    private readonly Type _type;
    private readonly IServiceCaller _serviceCaller;

    /// <summary>
    /// Used whenever the caller leaves the timeout at its default.
    /// </summary>
    private readonly TimeSpan _requestTimeout = TimeSpan.FromMinutes(15);

    public CallerProxy(IServiceCaller serviceCaller)
    {
        _type = typeof(T);
        _serviceCaller = serviceCaller;
    }

    /// <summary>
    /// TimeSpan's default is zero, so zero cannot request an immediate timeout. For example,
    /// Timeout(TimeSpan.Zero) returns 15 minutes, while Timeout(TimeSpan.FromSeconds(30)) returns
    /// 30 seconds.
    /// </summary>
    private TimeSpan Timeout(TimeSpan timeout) => default != timeout ? timeout : _requestTimeout;

    public Task CallAsync(
        Expression<Action<T>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        // A fresh DispatchProxy is created per call; the non-generic Proxy serves members without
        // a result value.
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy>(), _type);

        return _serviceCaller.CallAsync(callRequest,
            Timeout(timeout),
            cancellationToken);
    }

    public Task<TResult> CallAsync<TResult>(
        Expression<Func<T, TResult>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        // Proxy<TResult> mirrors the member's return type.
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<TResult>>(), _type);

        return _serviceCaller.CallAsync<TResult>(callRequest,
            Timeout(timeout),
            cancellationToken);
    }

    public Task CallAsync(
        Expression<Func<T, Task>> exp, TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        // Task-returning members also use the non-generic Proxy and go to the non-generic
        // CallAsync, so only completion is reported.
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy>(), _type);

        return _serviceCaller.CallAsync(callRequest,
            Timeout(timeout),
            cancellationToken);
    }

    public Task<TResult> CallAsync<TResult>(
        Expression<Func<T, Task<TResult>>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        // The proxy is typed with the member's Task<TResult> return, but the service caller is
        // asked for TResult, so the caller gets the awaited value rather than a nested task.
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<Task<TResult>>>(), _type);

        return _serviceCaller.CallAsync<TResult>(callRequest,
            Timeout(timeout),
            cancellationToken);
    }

    public Task<Stream> CallAsyncStream(
        Expression<Func<T, Task<Stream>>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        // Stream results go through CallAsyncStream instead of CallAsync; the proxy type again
        // mirrors the member's own return type.
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<Task<Stream>>>(), _type);

        return _serviceCaller.CallAsyncStream(callRequest,
            Timeout(timeout),
            cancellationToken);
    }

    public Task<Stream> CallAsyncStream(
        Expression<Func<T, Stream>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        // A member that returns a Stream synchronously still yields an awaitable Task<Stream>
        // here.
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<Stream>>(), _type);

        return _serviceCaller.CallAsyncStream(callRequest,
            Timeout(timeout),
            cancellationToken);
    }

    public void Call(
        Expression<Action<T>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy>(), _type);

        // Blocks inside IServiceCaller.Call until the remote call completes or fails.
        _serviceCaller.Call(callRequest,
            Timeout(timeout),
            cancellationToken);
    }

    public TResult Call<TResult>(
        Expression<Func<T, TResult>> exp,
        TimeSpan timeout = new(),
        CancellationToken cancellationToken = new())
    {
        var callRequest = CallerHelper.GetRequest(exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<TResult>>(), _type);

        return _serviceCaller.Call<TResult>(callRequest,
            Timeout(timeout),
            cancellationToken);
    }
}
