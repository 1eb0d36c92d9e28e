namespace DesktopClient.Shared.Security;

/// <summary>
/// Accepts any server certificate; used only for the server status request.
/// </summary>
public class HttpClientHandlerWithoutCertVadiation : HttpClientHandler
{
    public HttpClientHandlerWithoutCertVadiation()
    {
        ServerCertificateCustomValidationCallback = DangerousAcceptAnyServerCertificateValidator;
    }
}
