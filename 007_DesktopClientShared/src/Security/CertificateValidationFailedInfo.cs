using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DesktopClient.Shared.Security;

/// <summary>
/// A server certificate that was refused, with the chain the server sent.
/// </summary>
public class CertificateValidationFailedInfo
{
    public Uri? Address { get; set; }
    public X509Certificate2 Certificate { get; set; } = null!;
    public X509Certificate2[] ChainCertificateElements { get; set; } = [];
    public SslPolicyErrors SslPolicyErrors { get; set; }
}

public class CertificateValidationFailedEventArgs : EventArgs
{
    public CertificateValidationFailedEventArgs(CertificateValidationFailedInfo certificateValidationFailed)
    {
        CertificateValidationFailed = certificateValidationFailed;
    }

    public CertificateValidationFailedInfo CertificateValidationFailed { get; }
}
