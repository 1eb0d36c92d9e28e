/*
 * Result of a failed call, carrying a message and an optional numeric code but no data.
 */
namespace DesktopClient.Ipc.Common.Services;

public class ErrorResponse : CallResponse
{
    public ErrorResponse(string message, int? errorCode = null)
    {
        Success = false;
        ErrorMessage = message;
        ErrorCode = errorCode;
    }
}
