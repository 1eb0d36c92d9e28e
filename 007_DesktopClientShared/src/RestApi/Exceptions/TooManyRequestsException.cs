using System.Net;

namespace DesktopClient.Shared.RestApi.Exceptions;

/// <summary>
/// The server refuses requests for a while after too many failed attempts; RetryAfter is when it
/// accepts them again (now when the server does not say).
/// </summary>
public class TooManyRequestsException : HttpRequestExtendedException
{
    public TooManyRequestsException(HttpResponseMessage response)
        : base(HttpStatusCode.TooManyRequests, null, $"StatusCode={(int)response.StatusCode} | ReasonPhrase={response.ReasonPhrase}")
    {
        var retryAfter = response.Headers.RetryAfter;
        RetryAfter = retryAfter?.Date
                     ?? (retryAfter?.Delta is { } delta ? DateTimeOffset.Now + delta : DateTimeOffset.Now);
    }

    public DateTimeOffset RetryAfter { get; }
}
