/*
 * Error for a failed remote call that keeps the numeric code reported by the other side.
 * CallResponse.EnsureSuccessResult throws it on the calling side.
 */
namespace DesktopClient.Ipc.Common.Services;

public class IpcException : Exception
{
    public int? ErrorCode { get; set; }

    public IpcException()
    {
    }

    public IpcException(string? message, int? errorCode) : base(message)
    {
        ErrorCode = errorCode;
    }

    /// <summary>
    /// Copies the original message and keeps the original exception as the inner exception.
    /// </summary>
    public IpcException(Exception originalException, int? errorCode) : base(originalException.Message, originalException)
    {
        ErrorCode = errorCode;
    }

    public IpcException(string? message, Exception? innerException) : base(message, innerException)
    {
    }
}
