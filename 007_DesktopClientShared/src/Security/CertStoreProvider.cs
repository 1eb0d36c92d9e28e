using System.Security.Cryptography.X509Certificates;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Shared.Security;

/// <summary>
/// Certificates the user chose to trust, kept as PEM in "cert.store" in the data folder. The
/// service writes it; the agent reads the same file, so every read loads it again.
/// </summary>
public class CertStoreProvider : ICertStoreProviderReadonly, ICertStoreService
{
    private readonly ILogger<CertStoreProvider> _logger;
    private readonly string _filePath;
    private readonly object _lock = new();

    public CertStoreProvider(ILogger<CertStoreProvider> logger, IOptions<StorageOptions> storageOptions)
    {
        _logger = logger;
        _filePath = Path.Combine(storageOptions.Value.DataApplicationFolder, "cert.store");
    }

    public X509Certificate2[] RootCertificates => Load().Where(IsRoot).ToArray();

    public X509Certificate2[] ServerCertificates => Load().Where(cert => !IsRoot(cert)).ToArray();

    public bool Contains(X509Certificate2 certificate)
    {
        return Load().Any(cert => cert.Thumbprint == certificate.Thumbprint);
    }

    public void StoreCertificate(X509Certificate2 certificate)
    {
        lock (_lock)
        {
            if (Contains(certificate))
            {
                return;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.AppendAllText(_filePath, certificate.ExportCertificatePem() + Environment.NewLine);
            _logger.LogInformation("Certificate stored as trusted. | Thumbprint={Thumbprint} | Subject={Subject}", certificate.Thumbprint, certificate.Subject);
        }
    }

    private X509Certificate2[] Load()
    {
        lock (_lock)
        {
            if (!File.Exists(_filePath))
            {
                return [];
            }

            try
            {
                var collection = new X509Certificate2Collection();
                collection.ImportFromPemFile(_filePath);
                return collection.ToArray();
            }
            catch (Exception ex)
            {
                _logger.LogError("Reading the certificate store failed. | Path={Path} | Error={Message}", _filePath, ex.Message);
                return [];
            }
        }
    }

    private static bool IsRoot(X509Certificate2 certificate)
    {
        return certificate.SubjectName.RawData.AsSpan().SequenceEqual(certificate.IssuerName.RawData);
    }
}
