using DesktopClient.Shared.Security;

namespace DesktopClient.Shared.Services;

/// <summary>
/// State of one messaging socket, with the certificate failure that keeps it from connecting.
/// </summary>
public class ConnectionStateInfo
{
    public enum State
    {
        Connecting,
        Connected,
        Disconnected,
        CertificateValidationFailed,
        UnknownCAError = CertificateValidationFailed,
        CertificateInvalid = CertificateValidationFailed
    }

    public State ConnectionState { get; set; }

    public CertificateValidationFailedInfo? CertificateValidationFailedInfo { get; set; }

    public bool IsConnected => ConnectionState == State.Connected;
}
