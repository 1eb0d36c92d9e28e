using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Shared.Security;

/// <summary>
/// Accepts a server certificate the system trusts, or one the user trusted (kept in the
/// certificate store); any other is refused and reported through CertificateValidationFailed.
/// </summary>
public class CertificateValidator
{
    private readonly ILogger<CertificateValidator> _logger;
    private readonly ICertStoreProviderReadonly _certStore;

    public event EventHandler<CertificateValidationFailedEventArgs>? CertificateValidationFailed;

    public CertificateValidator(ILogger<CertificateValidator> logger, ICertStoreProviderReadonly certStore)
    {
        _logger = logger;
        _certStore = certStore;
    }

    public bool CertificateCallback(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }

        if (certificate is null)
        {
            return false;
        }

        var leaf = X509CertificateLoader.LoadCertificate(certificate.GetRawCertData());
        var issuers = chain?.ChainElements
            .Select(element => X509CertificateLoader.LoadCertificate(element.Certificate.RawData))
            .Where(cert => cert.Thumbprint != leaf.Thumbprint)
            .ToArray() ?? [];

        if (Validate(leaf, issuers))
        {
            return true;
        }

        _logger.LogWarning("Server certificate refused. | Thumbprint={Thumbprint} | Errors={Errors}", leaf.Thumbprint, sslPolicyErrors);
        CertificateValidationFailed?.Invoke(this, new CertificateValidationFailedEventArgs(new CertificateValidationFailedInfo
        {
            Certificate = leaf,
            ChainCertificateElements = issuers,
            SslPolicyErrors = sslPolicyErrors
        }));

        return false;
    }

    /// <summary>
    /// True when the certificate itself is stored, or it chains to a stored root.
    /// </summary>
    public bool Validate(X509Certificate2 leaf, X509Certificate2[] issuers)
    {
        if (_certStore.Contains(leaf))
        {
            return true;
        }

        var roots = _certStore.RootCertificates;
        if (roots.Length == 0)
        {
            return false;
        }

        using var chain = new X509Chain();
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
        chain.ChainPolicy.CustomTrustStore.AddRange(roots);
        chain.ChainPolicy.ExtraStore.AddRange(issuers);

        return chain.Build(leaf);
    }
}
