/*
 * Implements the storage file provider contract by returning service.ini inside the configured
 * data application folder, with options captured once at construction.
 */
using System.IO;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;
using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Service;

internal class Filestorage : IStorageFileProvider
{
    private readonly StorageOptions _options;

    public Filestorage(IOptions<StorageOptions> options)
    {
        _options = options.Value;
    }

    public string GetFilePath()
    {
        return Path.Combine(_options.DataApplicationFolder, "service.ini");
    }
}
