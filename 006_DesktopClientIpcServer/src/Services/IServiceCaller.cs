using DesktopClient.Ipc.Common.Services;

namespace DesktopClient.Ipc.Server.Services
{
    /// <summary>
    /// Sends call requests to a named client and waits for its reply.
    /// </summary>
    public interface IServiceCaller
    {
        /// <summary>
        /// Value will be deserialized into object of specified result type.
        /// </summary>
        /// <typeparam name="Response">result type</typeparam>
        Task<Response> CallAsync<Response>(string clientName, CallRequest request, TimeSpan timeout, CancellationToken ct = default);

        /// <summary>
        /// Void function call.
        /// </summary>
        Task CallAsync(string clientName, CallRequest request, TimeSpan timeout, CancellationToken ct = default);

        /// <summary>
        /// A stream response.
        /// </summary>
        Task<Stream> CallAsyncStream(string clientName, CallRequest request, TimeSpan timeout, CancellationToken ct);

        /// <summary>
        /// Start serving received requests.
        /// </summary>
        public void Start();

        /// <summary>
        /// Stop serving
        /// </summary>
        public void Stop();
    }
}
