/*
 * Calls a service interface on a named client, with a lambda naming the method and its arguments.
 * The overloads cover void, value-returning, Task, Task-with-result and stream results. The
 * ordinary overloads take a nullable timeout that defaults to null, while the stream overloads
 * take a plain TimeSpan whose default is zero.
 */
using System.Linq.Expressions;

namespace DesktopClient.Ipc.Server.Services
{
    public interface ICallerProxy<ServiceInterface>
    {
        /// <summary>
        /// The call arrives as an expression tree rather than a compiled delegate, so the method
        /// and arguments can be read from it instead of being run locally.
        /// </summary>
        Task CallAsync(string clientName, Expression<Action<ServiceInterface>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default);
        Task<TResult> CallAsync<TResult>(string clientName, Expression<Func<ServiceInterface, TResult>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default);

        Task CallAsync(string clientName, Expression<Func<ServiceInterface, Task>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default);
        Task<TResult> CallAsync<TResult>(string clientName, Expression<Func<ServiceInterface, Task<TResult>>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default);

        Task<Stream> CallAsyncStream(string clientName, Expression<Func<ServiceInterface, Stream>> exp, TimeSpan timeout = default, CancellationToken cancellationToken = default);
        Task<Stream> CallAsyncStream(string clientName, Expression<Func<ServiceInterface, Task<Stream>>> exp, TimeSpan timeout = default, CancellationToken cancellationToken = default);
    }
}
