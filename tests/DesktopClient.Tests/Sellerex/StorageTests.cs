using Microsoft.Extensions.Logging.Abstractions;
using Newtonsoft.Json.Linq;
using Sellerex.Storage;
using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Tests.Sellerex;

public sealed class StorageTests : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory().FullName;

    private sealed class FileProvider(string path) : ISecuredStorageFileProvider, IStorageFileProvider
    {
        public string GetFilePath() => path;
    }

    public record Printer(string Name, string IpAddress);

    private string StoragePath => Path.Combine(_folder, "storage.dat");

    private ScopedSecureStorage<Printer[]> CreatePrinters() => new(NullLogger.Instance,
        new SecureJsonStorage(new FileProvider(StoragePath), NullLogger<SecureJsonStorage>.Instance), "FallbackPrinting:Printers", null!);

    [Fact]
    public void ScopedSecureStorage_PersistsEncryptedNestedJson_AndReloads()
    {
        var storage = CreatePrinters();
        Assert.Null(storage.Value);
        storage.Value = [new Printer("Office", "127.0.0.1")];
        storage.Persist();

        Assert.DoesNotContain("Office", File.ReadAllText(StoragePath));
        var document = JObject.Parse(SecureJsonStorage.Decrypt(File.ReadAllBytes(StoragePath), StoragePath));
        Assert.Equal("Office", (string?)document.SelectToken("FallbackPrinting.Printers[0].Name"));

        Assert.Equal("127.0.0.1", Assert.Single(CreatePrinters().Value).IpAddress);

        storage.Clear();
        Assert.Null(storage.Value);
        Assert.Null(CreatePrinters().Value);
    }

    [Fact]
    public void ScopedStorage_ClearGivesFreshDefault_AndUnreadableFileFallsBackToDefault()
    {
        var jsonStorage = new SecureJsonStorage(new FileProvider(StoragePath), NullLogger<SecureJsonStorage>.Instance);
        var storage = new ScopedStorage<HashSet<string>>(NullLogger.Instance, jsonStorage, "Denied", ["x"]);
        storage.Value.Add("y");
        storage.Persist();
        storage.Clear();
        Assert.Equal(["x"], storage.Value);

        File.WriteAllBytes(StoragePath, [1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30]);
        Assert.Equal(["x"], new ScopedStorage<HashSet<string>>(NullLogger.Instance, jsonStorage, "Denied", ["x"]).Value);
    }

    [Fact]
    public void IniStorage_KeepsSectionKeyValuesAcrossInstances_AndRemovesSections()
    {
        var provider = new FileProvider(Path.Combine(_folder, "service.ini"));
        IStorage storage = new IniStorage(provider);
        storage["CachedServerAddress", "address"] = "127.0.0.1";
        storage["CachedServerAddress", "port"] = "8080";
        storage["Other", "key"] = "value";

        IStorage reloaded = new IniStorage(provider);
        Assert.True(reloaded.TryGetValue("CachedServerAddress", "port", out var port));
        Assert.Equal("8080", port);
        Assert.Equal("127.0.0.1", reloaded["CachedServerAddress", "address"]);
        Assert.Null(reloaded["CachedServerAddress", "missing"]);

        reloaded.RemoveSection("CachedServerAddress");
        IStorage afterRemove = new IniStorage(provider);
        Assert.False(afterRemove.TryGetValue("CachedServerAddress", "address", out _));
        Assert.Equal("value", afterRemove["Other", "key"]);
    }

    public void Dispose() => Directory.Delete(_folder, true);
}
