namespace DesktopClient.Shared.RestApi.Exceptions;

/// <summary>
/// Error body the server sends with a failed request.
/// </summary>
public class ErrorResponse
{
    public string? Error { get; set; }

    public long Code { get; set; }

    public override string ToString() => $"Error={Error} | Code={Code}";
}
