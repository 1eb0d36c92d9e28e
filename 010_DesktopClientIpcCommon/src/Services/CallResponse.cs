/*
 * Outcome of a remote call. It is turned into a metadata dictionary that travels beside the
 * serialized data, and rebuilt from that dictionary on the other side.
 */
namespace DesktopClient.Ipc.Common.Services;

public class CallResponse
{
    public object? Data { get; set; }
    public bool Success { get; set; }
    public string? ErrorMessage { get; set; }
    public int? ErrorCode { get; set; }

    public void EnsureSuccessResult()
    {
        if (!Success)
        {
            throw new IpcException(ErrorMessage, ErrorCode);
        }
    }

    /// <summary>
    /// All three keys must be present or the indexer throws. The error code goes through ToString
    /// and int.TryParse because JSON numbers read back as Int64, not Int32. For example, 42L
    /// becomes 42, while a null or non-numeric value gives null.
    /// </summary>
    public static CallResponse FromMetadata(object? data, Dictionary<string, object> metadata)
    {
        return new CallResponse
        {
            Data = data,
            Success = (bool)metadata["success"],
            ErrorMessage = (string?)metadata["errorMessage"],
            ErrorCode = int.TryParse(metadata["errorCode"]?.ToString(), out var errorCode) ? errorCode : null
        };
    }

    public Dictionary<string, object?> ToMetadata()
    {
        return new Dictionary<string, object?>
        {
            { "success", Success },
            { "errorMessage", ErrorMessage },
            { "errorCode", ErrorCode }
        };
    }
}
