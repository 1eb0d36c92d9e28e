/*
 * Resolves the secured storage file as storage.dat inside the configured user application folder.
 * The path is computed once when constructed and returned unchanged by every call.
 */
using DesktopClient.Shared.Configuration.Options;
using Sellerex.Storage.SecureStorage;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.Storage;

public class SecuredStorageFileProvider : ISecuredStorageFileProvider
{
    private readonly string _secureStorageFile;

    public SecuredStorageFileProvider(IOptions<StorageOptions> storageOptions, IOptions<AppOptions> options)
    {
        _secureStorageFile = Path.Combine(storageOptions.Value.UserApplicationFolder, "storage.dat");
    }

    public string GetFilePath() => _secureStorageFile;
}
