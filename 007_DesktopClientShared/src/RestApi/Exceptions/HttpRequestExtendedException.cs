using System.Net;

namespace DesktopClient.Shared.RestApi.Exceptions;

/// <summary>
/// A failed request with the status code and the server's error body, when it sent one.
/// </summary>
public class HttpRequestExtendedException : HttpRequestException
{
    public HttpRequestExtendedException(HttpStatusCode statusCode, ErrorResponse? errorResponse, string message)
        : base(message, null, statusCode)
    {
        ErrorResponse = errorResponse;
    }

    public ErrorResponse? ErrorResponse { get; }
}

public class InvalidScopeException(HttpStatusCode statusCode, ErrorResponse? errorResponse, string message)
    : HttpRequestExtendedException(statusCode, errorResponse, message);

public class UnauthorizedClientException(HttpStatusCode statusCode, ErrorResponse? errorResponse, string message)
    : HttpRequestExtendedException(statusCode, errorResponse, message);

public class InvalidGrantException(HttpStatusCode statusCode, ErrorResponse? errorResponse, string message)
    : HttpRequestExtendedException(statusCode, errorResponse, message);

public class UserNotFoundException(HttpStatusCode statusCode, ErrorResponse? errorResponse, string message)
    : HttpRequestExtendedException(statusCode, errorResponse, message);

public class PrinterNotFoundException(HttpStatusCode statusCode, ErrorResponse? errorResponse, string message)
    : HttpRequestExtendedException(statusCode, errorResponse, message);
