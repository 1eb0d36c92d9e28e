/*
 * Read-only view of stored root and server certificates, plus a check whether a given certificate
 * is present.
 */
using System.Security.Cryptography.X509Certificates;

namespace DesktopClient.Shared.Security;

public interface ICertStoreProviderReadonly
{
    X509Certificate2[] RootCertificates { get; }

    X509Certificate2[] ServerCertificates { get; }

    bool Contains(X509Certificate2 certificate);
}
