/*
 * Keeps the private profile in secure JSON storage under the PrivateProfile type name, passing a
 * fresh PrivateProfile instance to the base.
 */
using Microsoft.Extensions.Logging;
using Sellerex.Storage;

namespace DesktopClient.Agent.Library.Services.Authentication;

internal class PrivateProfileStorage : ScopedSecureStorage<PrivateProfile>, IPrivateProfileStorage
{
    public PrivateProfileStorage(ILogger<PrivateProfileStorage> logger, SecureJsonStorage secureStorage) :
        base(logger, secureStorage, nameof(PrivateProfile), new PrivateProfile())
    {
    }
}
