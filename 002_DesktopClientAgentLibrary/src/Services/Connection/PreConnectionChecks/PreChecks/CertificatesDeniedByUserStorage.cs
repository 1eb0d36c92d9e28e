/*
 * Persists a set of strings under the storage key "CertificatesDeniedByUser" through a scoped
 * secure JSON storage base class.
 */
using DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks;
using DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;
using DesktopClient.Ipc.Client;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Extensions;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;

class CertificatesDeniedByUserStorage : Sellerex.Storage.ScopedStorage<HashSet<string>>
{
    /// <summary>
    /// The empty collection expression passed last becomes an empty HashSet&lt;string&gt;.
    /// </summary>
    public CertificatesDeniedByUserStorage(ILogger<CertificatesDeniedByUserStorage> logger, Sellerex.Storage.SecureJsonStorage secureStorage) : base(logger, secureStorage, "CertificatesDeniedByUser", [])
    {
    }
}
