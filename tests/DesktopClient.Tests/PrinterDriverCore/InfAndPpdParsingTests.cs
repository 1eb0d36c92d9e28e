using System.IO.Compression;
using System.Runtime.InteropServices;
using PrinterDriverCore.MacOs;
using PrinterDriverCore.Windows;

namespace DesktopClient.Tests.DriverCore;

public sealed class InfAndPpdParsingTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("pdc-parse-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static readonly string Arch = RuntimeInformation.OSArchitecture == Architecture.Arm64 ? "arm64" : "amd64";
    private static readonly string OtherArch = Arch == "arm64" ? "amd64" : "arm64";

    private static string Inf(string driverVer) => $"""
        [Version]
        Signature="$Windows NT$"
        ClassGuid={WellKnownInfClassGuid.PrinterGuid}
        {driverVer}

        [Manufacturer]
        %Contoso%=Contoso,NT{Arch},NT{OtherArch},NT{Arch}.999

        [ControlFlags]
        AlwaysExcludeFromSelect=Contoso Hidden

        [Contoso.NT{Arch}]
        "Contoso Laser 100" = Install100,usbprint\contoso100
        %Model200% = Install200
        "Contoso Hidden" = InstallHidden

        [Contoso.NT{OtherArch}]
        "Contoso Other Arch" = InstallOther

        [Contoso.NT{Arch}.999]
        "Contoso Future" = InstallFuture

        [Strings]
        Contoso="Contoso"
        Model200="Contoso Laser 200"
        """;

    [Fact]
    public void InfFile_ListsModelsOfTheDecorationForThisSystem()
    {
        var file = Path.Combine(_dir, "contoso.inf");
        File.WriteAllText(file, Inf("DriverVer=06/21/2006,10.0.19041.1"));

        var parser = new PrinterInfModelParser(file);

        Assert.Equal(WellKnownInfClassGuid.PrinterGuid, parser.ClassGuid);
        Assert.Equal(new Version(10, 0, 19041, 1), parser.DriverVersion);
        Assert.Equal(["Contoso Laser 100", "Contoso Laser 200"], parser.GetModelsForCurrentEnvironment());
        Assert.True(parser.ContainsModelForCurrentEnvironment("Contoso Laser 200"));
        Assert.False(parser.ContainsModelForCurrentEnvironment("Contoso Hidden"));
        Assert.False(parser.ContainsModelForCurrentEnvironment("Contoso Other Arch"));
        Assert.False(parser.ContainsModelForCurrentEnvironment("Contoso Future"));
    }

    [Theory]
    [InlineData("")]
    [InlineData("DriverVer=06/21/2006")]
    [InlineData("DriverVer=06/21/2006,ten")]
    public void InfWithoutValidDriverVersion_IsRejected(string driverVer)
        => Assert.Throws<InvalidDataException>(() => PrinterInfModelParser.ParserFromString(Inf(driverVer)));

    private const string PpdHeader = """
        *PPD-Adobe: "4.3"
        *FileVersion: "1.2"
        *Manufacturer: "Contoso"
        *ModelName: "Contoso Laser 100"
        *Product: "(Contoso Laser 100)"
        *NickName: "Contoso Laser 100 PS"
        *PCFileName: "CONTOSO.PPD"
        *APAirPrint: True
        """;

    private const string PpdFilters = """
        *cupsFilter: "application/vnd.cups-raster 0 /Library/Printers/Contoso/filter/rastertocontoso"
        *cupsFilter2: "application/pdf application/vnd.cups-pdf 0 /usr/libexec/contoso/pdftocontoso"
        *cupsICCProfile RGB../Plain: "/Library/ColorSync/Profiles/contoso.icc"
        """;

    private string WritePpd(string content, bool gzip)
    {
        var file = Path.Combine(_dir, gzip ? "model.ppd.gz" : "model.ppd");
        using var stream = File.Create(file);
        using Stream target = gzip ? new GZipStream(stream, CompressionLevel.Fastest) : stream;
        using var writer = new StreamWriter(target);
        writer.Write(content.ReplaceLineEndings("\n"));
        return file;
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Ppd_HeaderIsParsed_PlainOrGzipped(bool gzip)
    {
        var file = WritePpd(PpdHeader + "\n" + PpdFilters, gzip);

        Assert.True(PpdModel.TryParse(file, out var model));

        Assert.Equal(new Version(1, 2, 0, 0), model.Version);
        Assert.Equal("Contoso", model.Manufacturer);
        Assert.Equal("Contoso Laser 100", model.Product);
        Assert.Equal("Contoso Laser 100 PS", model.NickName);
        Assert.Equal("/Library/Printers/Contoso", model.DriverFolder);
        Assert.True(model.IsAirPrint);
        Assert.Equal(file, model.PpdFile);
    }

    [Theory]
    [InlineData(100, true)]
    [InlineData(600, false)]
    public void Ppd_HeaderIsSearchedInTheFirst500Lines(int paddingLines, bool found)
    {
        var padding = string.Concat(Enumerable.Repeat("*% comment\n", paddingLines));
        var file = WritePpd(padding + PpdHeader, false);

        Assert.Equal(found, PpdModel.TryParse(file, out _));
    }

    [Fact]
    public void Ppd_WithoutNickName_OrMissing_IsNotParsed()
    {
        var file = WritePpd(PpdHeader.Replace("*NickName", "*ShortNickName"), false);

        Assert.False(PpdModel.TryParse(file, out _));
        Assert.False(PpdModel.TryParse(Path.Combine(_dir, "missing.ppd"), out _));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Ppd_DependencyEntries_AreDriverFolderAndFiltersOutsideIt(bool gzip)
    {
        var file = WritePpd(PpdHeader + "\n" + PpdFilters, gzip);
        Assert.True(PpdModel.TryParse(file, out var model));

        var entries = model.GetDependencyEntries();

        Assert.Equal(
            ["/Library/ColorSync/Profiles/contoso.icc", "/Library/Printers/Contoso", "/usr/libexec/contoso/pdftocontoso"],
            entries.Select(e => e.FullName).Order());
        Assert.IsType<DirectoryInfo>(entries.Single(e => e.FullName == "/Library/Printers/Contoso"));
    }
}
