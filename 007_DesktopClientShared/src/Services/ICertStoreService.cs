/*
 * Contract for adding one X509 certificate to a certificate store.
 */
using System.Security.Cryptography.X509Certificates;

namespace DesktopClient.Shared.Services;

public interface ICertStoreService
{
    void StoreCertificate(X509Certificate2 certificate);
}
