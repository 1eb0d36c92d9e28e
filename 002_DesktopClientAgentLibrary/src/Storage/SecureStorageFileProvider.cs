/*
 * Gives the secure storage library one fixed file path, storage.dat in the configured user
 * application folder, computed once at construction.
 */
using DesktopClient.Shared.Configuration.Options;
using Sellerex.Storage.SecureStorage;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.Storage;

internal class SecureStorageFileProvider : ISecuredStorageFileProvider
{
    private readonly string _file;

    public SecureStorageFileProvider(IOptions<StorageOptions> options)
    {
        _file = Path.Combine(options.Value.UserApplicationFolder, "storage.dat");
    }

    public string GetFilePath()
    {
        return _file;
    }
}
