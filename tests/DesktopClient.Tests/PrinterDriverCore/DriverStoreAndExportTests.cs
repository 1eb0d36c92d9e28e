using System.Formats.Tar;
using System.IO.Compression;
using System.Security.Cryptography;
using DesktopClient.Interop.Windows;
using DesktopClient.Interop.Windows.Spooler;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using PrinterDriverCore;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;
using Sellerex.Algorithm;
using Sellerex.Extensions;
using Sellerex.Storage;
using CompressionUtils = Sellerex.Compression.Utils;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;
using Win = PrinterDriverCore.Windows;

namespace DesktopClient.Tests.DriverCore;

public sealed class DriverStoreAndExportTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("pdc-store-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private sealed class ArchiveDownloader : IDownloader
    {
        public Dictionary<HashValue, byte[]> Archives { get; } = [];
        public int Downloads { get; private set; }

        public async Task DownloadFileAsync(HashValue hash, FileStream saveTo)
        {
            Downloads++;
            await saveTo.WriteAsync(Archives[hash]);
        }
    }

    private string CreateDriverFolder()
    {
        var folder = Path.Combine(_dir, "driver");
        Directory.CreateDirectory(Path.Combine(folder, "amd64"));
        File.WriteAllText(Path.Combine(folder, "contoso.inf"), "[Version]");
        File.WriteAllBytes(Path.Combine(folder, "amd64", "unidrv.dll"), [1, 2, 3]);
        return folder;
    }

    private static HashValue DirectoryHash(string folder)
        => new("sha256", SHA256.Create().CalculcateHashDirectory(folder, true));

    private Win.DriverStoreRepository Repository(IDownloader downloader)
        => new(Options.Create(new PrinterDriverCoreOptions { DriverStorageFolder = Path.Combine(_dir, "store") }), downloader);

    [Fact]
    public async Task DriverPackage_IsStoredUnderItsHash_AndFoundThereLater()
    {
        var source = CreateDriverFolder();
        var hash = DirectoryHash(source);
        var archive = Path.Combine(_dir, "driver.tar.gz");
        await CompressionUtils.CreateTarGzFromDirectoryAsnyc(source, archive);
        var downloader = new ArchiveDownloader { Archives = { [hash] = File.ReadAllBytes(archive) } };
        var repository = Repository(downloader);
        var driver = new PrinterDriverInfo { Model = "Contoso", Hash = hash };

        var stored = await repository.GetDriverAsync(driver);
        var again = await repository.GetDriverAsync(driver);

        Assert.Equal(Path.Combine(_dir, "store", "Drivers", hash.Hash), stored);
        Assert.Equal(stored, again);
        Assert.Equal(hash, DirectoryHash(stored));
        Assert.Equal(1, downloader.Downloads);

        File.WriteAllText(Path.Combine(stored, "contoso.inf"), "tampered");
        await repository.GetDriverAsync(driver);
        Assert.Equal(2, downloader.Downloads);
        Assert.Equal(hash, DirectoryHash(stored));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Configuration_IsUnpackedFromTarGzOrZip_IntoAFileNamedByHash(bool tarGz)
    {
        byte[] content = [7, 7, 7];
        var hash = new HashValue("sha256", Convert.ToHexStringLower(SHA256.HashData(content)));
        var archive = new MemoryStream();
        if (tarGz)
        {
            using var gzip = new GZipStream(archive, CompressionLevel.Fastest, leaveOpen: true);
            using var tar = new TarWriter(gzip);
            tar.WriteEntry(new PaxTarEntry(TarEntryType.RegularFile, "settings.dat") { DataStream = new MemoryStream(content) });
        }
        else
        {
            using var zip = new ZipArchive(archive, ZipArchiveMode.Create, leaveOpen: true);
            using var entry = zip.CreateEntry("settings.dat").Open();
            entry.Write(content);
        }
        var downloader = new ArchiveDownloader { Archives = { [hash] = archive.ToArray() } };
        var repository = Repository(downloader);

        var file = await repository.GetConfigurationAsync(new PrinterConfiguration { Hash = hash });
        await repository.GetConfigurationAsync(new PrinterConfiguration { Hash = hash });

        Assert.Equal(Path.Combine(_dir, "store", "Configurations", hash.Hash), file);
        Assert.Equal(content, File.ReadAllBytes(file));
        Assert.Equal(1, downloader.Downloads);
    }

    private sealed class FakeSpooler(string infPath) : IPrintersApi, IPortsApi, IDriversApi, IPrintUiApi
    {
        public IEnumerable<PRINTER_INFO_2> EnumPrinters()
            => [new PRINTER_INFO_2 { pPrinterName = "Office", pPortName = "DC_PORT_Office", pDriverName = "Contoso Laser" }];

        public IEnumerable<DetailedPortInfo> EnumPorts() =>
        [
            new DetailedPortInfo
            {
                PortInfo = new PORT_INFO_2 { pPortName = "DC_PORT_Office" },
                PortDataTcp = new PORT_DATA_1 { dwProtocol = (uint)ProtocolType.Lpr, sztHostAddress = "127.0.0.1", sztQueue = "office", dwPortNumber = 515 },
            },
        ];

        public IEnumerable<DRIVER_INFO_8> EnumPrinterDrivers()
            => [new DRIVER_INFO_8 { pName = "Contoso Laser", dwlDriverVersion = 0x0003_0001_0000_0002, pszInfPath = infPath }];

        public void ExportSettings(string printerName, string exportTo, ILogger logger)
            => File.WriteAllText(exportTo, "settings of " + printerName);

        public void ImportSettings(string printerName, string importFrom, ILogger logger) => throw new NotSupportedException();
        public void AddPrinter(string printerName, string portName, string driverName, PRINTER_ATTRIBUTE attributes, string? comment = null) => throw new NotSupportedException();
        public void AddPrinter(string printerUri, string printerName, PRINTER_ATTRIBUTE attributes, string? comment = null) => throw new NotSupportedException();
        public void UpdatePrinter(string printerName, PRINTER_ATTRIBUTE addAttributes, PRINTER_ATTRIBUTE clearAttributes, string? newName = null) => throw new NotSupportedException();
        public void DeletePrinter(string printerName) => throw new NotSupportedException();
        public void AddLprPort(string portName, string hostAddress, string queue, uint portNumber) => throw new NotSupportedException();
        public void DeletePort(string portName) => throw new NotSupportedException();
        public void InstallPrinterDriver(string infPath, string model) => throw new NotSupportedException();
    }

    private Win.PrinterManager WindowsPrinterManager()
    {
        var spooler = new FakeSpooler(Path.Combine(CreateDriverFolder(), "contoso.inf"));
        var driverManager = new Win.DriverManager(NullLogger<Win.DriverManager>.Instance, null!, null!, spooler);
        var configurationManager = new Win.ConfigurationManager(NullLogger<Win.ConfigurationManager>.Instance, null!, spooler, spooler);
        return new Win.PrinterManager(NullLogger<Win.PrinterManager>.Instance, Options.Create(new PrinterDriverCoreOptions()),
            driverManager, new SystemTemporaryStorage(), configurationManager, spooler, spooler, spooler);
    }

    [Fact]
    public async Task ExportedPrinter_ArchivesUnpackToContentWithTheReportedHashes()
    {
        var manager = WindowsPrinterManager();

        var exported = await manager.ExportPrinterAsync(new PrinterInfo { Name = "Office" });

        try
        {
            var driver = Directory.CreateDirectory(Path.Combine(_dir, "exported-driver")).FullName;
            await TarFile.ExtractToDirectoryAsync(new GZipStream(File.OpenRead(exported.DriverFile), CompressionMode.Decompress), driver, false);
            Assert.Equal(exported.DriverHash, DirectoryHash(driver));
            Assert.True(File.Exists(Path.Combine(driver, "amd64", "unidrv.dll")));

            var configuration = Directory.CreateDirectory(Path.Combine(_dir, "exported-configuration")).FullName;
            await TarFile.ExtractToDirectoryAsync(new GZipStream(File.OpenRead(exported.ConfigurationFile), CompressionMode.Decompress), configuration, false);
            var settings = Directory.GetFiles(configuration).Single();
            Assert.Equal("settings of Office", File.ReadAllText(settings));
            Assert.Equal(exported.ConfigurationHash.Hash, SHA256.Create().CalculateHashFile(settings));
        }
        finally
        {
            File.Delete(exported.DriverFile);
            File.Delete(exported.ConfigurationFile);
        }
    }

    [Fact]
    public async Task ExportOfUnknownPrinter_Throws()
        => await Assert.ThrowsAsync<PrinterNotFoundException>(() => WindowsPrinterManager().ExportPrinterAsync(new PrinterInfo { Name = "Nope" }));
}
