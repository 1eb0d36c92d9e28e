using System.Security.Cryptography;
using Sellerex.Algorithm;
using Sellerex.Compression;
using Sellerex.Extensions;
using Sellerex.IO;

namespace DesktopClient.Tests.Sellerex;

public class IoTests
{
    [Fact]
    public void TemporaryEntries_AreDeletedOnDispose_UnlessCancelled()
    {
        var file = new TemporaryFile();
        var directory = new TemporaryDirectory();
        Assert.True(file.FileSystemInfo.Exists);
        Assert.True(directory.FileSystemInfo.Exists);
        File.WriteAllText(Path.Combine(directory.FullName, "Preset.plist"), "x");
        file.Dispose();
        directory.Dispose();
        Assert.False(File.Exists(file.FullName));
        Assert.False(Directory.Exists(directory.FullName));

        var kept = new TemporaryDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        Assert.False(kept.FileSystemInfo.Exists);
        kept.Create();
        kept.CancelDeleteOnDispose();
        kept.Dispose();
        Assert.True(Directory.Exists(kept.FullName));
        Directory.Delete(kept.FullName);
    }

    [Fact]
    public async Task TarGzOfDirectory_ExtractsToSameHash()
    {
        using var source = new TemporaryDirectory();
        Directory.CreateDirectory(Path.Combine(source.FullName, "sub", "empty"));
        File.WriteAllText(Path.Combine(source.FullName, "a.ppd"), "driver");
        File.WriteAllText(Path.Combine(source.FullName, "sub", "b.txt"), "nested");
        File.CreateSymbolicLink(Path.Combine(source.FullName, "link.ppd"), "a.ppd");
        using var archive = new TemporaryFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
        using var target = new TemporaryDirectory();
        using var sha256 = SHA256.Create();

        await Utils.CreateTarGzFromDirectoryAsnyc(source.FullName, archive.FullName);
        Assert.True(archive.FullName.IsGzArchiveFile());
        await using (var stream = File.OpenRead(archive.FullName))
        {
            Assert.True(Utils.IsGzArchiveStream(stream));
            Assert.Equal(0, stream.Position);
            await Utils.ExtractTarGzToDirectoryAsync(stream, target.FullName);
        }

        var hash = source.CalculateHash(sha256);
        Assert.Equal(hash, target.CalculateHash(sha256));
        Assert.Equal(hash.Hash, sha256.CalculcateHashDirectory(target.FullName, true));
        Assert.Equal(hash, HashValue.Parse(hash.ToString()));
        File.AppendAllText(Path.Combine(target.FullName, "sub", "b.txt"), "!");
        Assert.NotEqual(hash.Hash, sha256.CalculcateHashDirectory(target.FullName, true));
    }

    [Fact]
    public async Task TarGzOfFile_ExtractsToSameFileHash()
    {
        using var source = new TemporaryFile();
        File.WriteAllText(source.FullName, "configuration");
        using var archive = new TemporaryFile();
        using var target = new TemporaryFile();
        using var sha256 = SHA256.Create();

        await Utils.CreateTarGzFromFileAsync(source.FullName, archive.FullName);
        await using (var stream = File.OpenRead(archive.FullName))
        {
            await Utils.ExtractTarGzFileAsync(stream, target.FullName);
        }

        var hash = HashValue.Parse("sha256:" + sha256.CalculateHashFile(target.FullName));
        Assert.Equal(hash, source.CalculateHash(sha256));
        Assert.False(source.FullName.IsGzArchiveFile());
    }
}
