/*
 * Treats only status codes 408, 502, 503 and 504 as transient, which the retry policy uses to
 * decide whether to resend a request; every other code, including 500 and 429, is not retried.
 */
using System.Net;

namespace DesktopClient.Shared.Extensions
{
    internal static class HttpStatusCodeExtensions
    {
        public static bool IsTransientErrorCode(this HttpStatusCode statusCode)
        {
            // https://github.com/App-vNext/Polly/wiki/Polly-and-HttpClientFactory
            switch (statusCode)
            {
                case HttpStatusCode.RequestTimeout:	    // 408
                case HttpStatusCode.BadGateway:         // 502
                case HttpStatusCode.GatewayTimeout:     // 504
                case HttpStatusCode.ServiceUnavailable: // 503
                    return true;
                default:
                    return false;
            }
        }
    }
}
