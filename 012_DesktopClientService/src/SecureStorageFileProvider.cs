/*
 * Implements both storage file provider contracts by returning storage.dat in the configured data
 * application folder, the same file name Program loads as a configuration source.
 */
using System.IO;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;
using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Service;

internal class SecureStorageFileProvider : ISecuredStorageFileProvider, IStorageFileProvider
{
    private readonly StorageOptions _options;

    public SecureStorageFileProvider(IOptions<StorageOptions> options)
    {
        _options = options.Value;
    }

    public string GetFilePath()
    {
        return Path.Combine(_options.DataApplicationFolder, "storage.dat");
    }
}
