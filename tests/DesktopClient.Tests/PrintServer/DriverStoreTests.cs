using System.Security.Cryptography;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using PrinterDriverCore.Models;
using Sellerex.Algorithm;

namespace DesktopClient.Tests.PrintServer;

[Collection(PrintServerCollection.Name)]
public class DriverStoreTests(PrintServerFixture f)
{
    [Fact]
    public async Task DriverPackage_UploadedWithItsHash_IsDownloadedByIt()
    {
        await f.SignInAsync();
        var content = RandomNumberGenerator.GetBytes(4096);
        var hash = new HashValue("sha256", Convert.ToHexString(SHA256.HashData(content)));
        var path = Path.GetTempFileName();

        await f.Api.UploadDriver(new Package(PortType.Ipp, "windows-x64", hash, new Version(1, 2)), new MemoryStream(content));
        await using (var saveTo = new FileStream(path, FileMode.Create))
        {
            await f.Api.DownloadFileFromDriverStore(hash, saveTo);
        }

        Assert.Equal(content, await File.ReadAllBytesAsync(path));
        File.Delete(path);
    }
}
