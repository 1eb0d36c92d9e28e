/*
 * Result of a successful call, wrapping the returned data, which may be null.
 */
namespace DesktopClient.Ipc.Common.Services;

public class SuccessResponse : CallResponse
{
    public SuccessResponse(object? data)
    {
        Data = data;
        Success = true;
    }
}
