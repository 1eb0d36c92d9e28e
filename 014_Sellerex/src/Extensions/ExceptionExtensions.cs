using System.Net;
using System.Net.Sockets;

namespace Sellerex.Extensions;

public static class ExceptionExtensions
{
    /// <summary>
    /// Whether the exception, or one it wraps, tells that the server could not be reached or is busy.
    /// </summary>
    public static bool IsHostUnavailableException(this Exception exception)
    {
        switch (exception)
        {
            case SocketException:
            case TimeoutException:
            case TaskCanceledException { InnerException: TimeoutException }:
            case HttpRequestException { StatusCode: null or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout }:
                return true;
            case AggregateException aggregate:
                return aggregate.InnerExceptions.Any(IsHostUnavailableException);
        }

        return exception.InnerException?.IsHostUnavailableException() ?? false;
    }
}
