/*
 * Turns strongly typed calls on a service interface T into CallRequests for a named client. Each
 * overload passes the lambda, a fresh DispatchProxy of T typed to the lambda's return type, and
 * T's Type to CallerHelper.GetRequest. It then hands the request to the IServiceCaller with the
 * client name, a timeout and the token. Timeouts default to fifteen minutes: plain calls
 * substitute this only for a null timeout, stream calls for a zero one.
 */
using System.Linq.Expressions;
using System.Reflection;
using DesktopClient.Ipc.Common.Helpers;

namespace DesktopClient.Ipc.Server.Services;

internal class CallerProxy<T> : ICallerProxy<T>
{
    private readonly Type _type;
    private readonly IServiceCaller _serviceCaller;
    private readonly TimeSpan _defaultTimeout = TimeSpan.FromMinutes(15);

    public CallerProxy(IServiceCaller serviceCaller)
    {
        _type = typeof (T);
        _serviceCaller = serviceCaller;
    }

    private TimeSpan Timeout(TimeSpan timeout)
    {
        // Stream overloads take a non-nullable TimeSpan, so zero means unset:
        // Timeout(TimeSpan.Zero) gives 15 minutes, while Timeout(30 seconds) stays 30 seconds.
        return timeout == default(TimeSpan) ? _defaultTimeout : timeout;
    }

    #region Call

    public Task CallAsync(
        string clientName,
        Expression<Action<T>> exp,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
    {
        // Only null is replaced, so passing TimeSpan.Zero sends a zero timeout rather than the
        // 15-minute default.
        timeout ??= _defaultTimeout;

        var request = CallerHelper.GetRequest(
            exp,
            DispatchProxy.Create<T, CallerHelper.Proxy>(),
            _type);

        return _serviceCaller.CallAsync(clientName, request, timeout.Value, cancellationToken);
    }

    public Task<TResult> CallAsync<TResult>(
        string clientName,
        Expression<Func<T, TResult>> exp,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
    {
        timeout ??= _defaultTimeout;

        var request = CallerHelper.GetRequest(
            exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<TResult>>(),
            _type);

        return _serviceCaller.CallAsync<TResult>(clientName, request, timeout.Value, cancellationToken);
    }

    public Task CallAsync(
        string clientName,
        Expression<Func<T, Task>> exp,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
    {
        timeout ??= _defaultTimeout;

        // Methods returning Task get the same untyped proxy and untyped CallAsync as void methods.
        var request = CallerHelper.GetRequest(
            exp,
            DispatchProxy.Create<T, CallerHelper.Proxy>(),
            _type);

        return _serviceCaller.CallAsync(clientName, request, timeout.Value, cancellationToken);
    }

    public Task<TResult> CallAsync<TResult>(
        string clientName,
        Expression<Func<T, Task<TResult>>> exp,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
    {
        timeout ??= _defaultTimeout;

        // The proxy is typed to Task<TResult> to match the lambda, while the caller is asked for
        // the unwrapped TResult.
        var request = CallerHelper.GetRequest(
            exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<Task<TResult>>>(),
            _type);

        return _serviceCaller.CallAsync<TResult>(clientName, request, timeout.Value, cancellationToken);
    }

    #endregion

    #region CallStream

    public Task<Stream> CallAsyncStream(
        string clientName,
        Expression<Func<T, Task<Stream>>> exp,
        TimeSpan timeout = default,
        CancellationToken cancellationToken = default)
    {
        var request = CallerHelper.GetRequest(
            exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<Task<Stream>>>(),
            _type);

        return _serviceCaller.CallAsyncStream(clientName, request, Timeout(timeout), cancellationToken);
    }

    public Task<Stream> CallAsyncStream(
        string clientName,
        Expression<Func<T, Stream>> exp,
        TimeSpan timeout = default,
        CancellationToken cancellationToken = default)
    {
        var request = CallerHelper.GetRequest(
            exp,
            DispatchProxy.Create<T, CallerHelper.Proxy<Stream>>(),
            _type);

        return _serviceCaller.CallAsyncStream(clientName, request, Timeout(timeout), cancellationToken);
    }

    #endregion
}
