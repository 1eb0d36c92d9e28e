using Microsoft.Extensions.Logging.Abstractions;
using PrinterDriverCore.Drivers;
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;
using Sellerex.Algorithm;
using Core = PrinterDriverCore.PrinterDriverCore;
using WindowsPlatformComparer = PrinterDriverCore.Windows.PlatformCompatibilityComparer;

namespace DesktopClient.Tests.DriverCore;

public class ConfigureSystemPrintersTests
{
    private sealed class RecordingPrinterManager(params PrinterInfo[] installed) : IPrinterManager, IPrinterDriversModelRepository
    {
        public List<string> Calls { get; } = [];
        public Exception? HealthError { get; init; }
        public string? FailingAdd { get; init; }

        public IEnumerable<PrinterInfo> GetPrinters() => installed;
        public IEnumerable<PrinterInfo> GetDriverCorePrinters() => installed;
        public void EnsureHealthyState() { if (HealthError is not null) throw HealthError; }
        public void Initialize() { }
        public Task InitializeAsync(CancellationToken ct) => Task.CompletedTask;

        public Task AddPrinterAsync(PrinterInfo printer)
        {
            Calls.Add("add " + printer.Name);
            return printer.Name == FailingAdd ? throw new InvalidOperationException("spooler") : Task.CompletedTask;
        }

        public Task RemovePrinterAsync(PrinterInfo printer) { Calls.Add("remove " + printer.Name); return Task.CompletedTask; }
        public Task UpdateConfigurationAsync(PrinterInfo printer) { Calls.Add("configure " + printer.Name); return Task.CompletedTask; }
        public Task<ExportedPrinter> ExportPrinterAsync(PrinterInfo printer) => throw new NotSupportedException();
    }

    private static PrinterInfo Lpr(string name, string version, string queue = "q", string model = "Contoso", string? platform = null) => new()
    {
        Name = name,
        PortInfo = new PortInfo { PortType = PortType.Lpr, Address = "127.0.0.1", Port = 515, Queue = queue },
        PrinterDriverInfo = new PrinterDriverInfo { Model = model, Version = Version.Parse(version), Platform = platform ?? WellKnownPlatforms.CurrentPlatform },
        PrinterConfiguration = new PrinterConfiguration { Name = "cfg", Hash = new HashValue("sha256", "00") },
    };

    private static PrinterInfo Ipp(string name, string model) => new()
    {
        Name = name,
        PortInfo = new PortInfo { PortType = PortType.Ipp, Uri = "ipp://127.0.0.1:8632/dc/ipp/" + name },
        PrinterDriverInfo = new PrinterDriverInfo { Model = model, Version = new Version(1, 0), Platform = "other" },
    };

    private static async Task<Core> StartedCore(RecordingPrinterManager manager)
    {
        var core = new Core(NullLogger<Core>.Instance, manager, manager, new WindowsPlatformComparer());
        await core.StartAsync(CancellationToken.None);
        return core;
    }

    [Fact]
    public async Task InstalledPrintersAreReconciled_IgnoringConfigurationAndDriverBuild()
    {
        var manager = new RecordingPrinterManager(Lpr("Kept", "3.1.0.0"), Lpr("Gone", "1.0"), Lpr("Upgraded", "1.0"), Ipp("Ipp", "old"));
        var core = await StartedCore(manager);

        var result = await core.ConfigureSystemPrinters(
        [
            Lpr("Kept", "3.1.7.2"),
            Lpr("Upgraded", "2.0"),
            Ipp("Ipp", "new"),
            Lpr("New", "1.0", queue: "other"),
            Lpr("OtherPlatform", "1.0", platform: "win-sparc"),
        ]);

        Assert.Equal(
            ["remove Gone", "remove Upgraded", "add Upgraded", "add New", "configure Kept", "configure Upgraded", "configure New"],
            manager.Calls);
        Assert.Equal(ConfiguringState.Configured, result.State);
        Assert.False(result.AnyPrinterConfigurationFailed);
    }

    [Fact]
    public async Task FailedPrinterIsReported_WhileOthersGoOn()
    {
        var manager = new RecordingPrinterManager { FailingAdd = "A" };
        var core = await StartedCore(manager);

        var result = await core.ConfigureSystemPrinters([Lpr("A", "1.0", "a"), Lpr("B", "1.0", "b")]);

        Assert.True(result.AnyPrinterConfigurationFailed);
        Assert.Equal(["add A", "add B", "configure A", "configure B"], manager.Calls);
        Assert.Equal(3, result.CurrentPrinterIndex);
    }

    [Fact]
    public async Task UnhealthySubsystem_ChangesNothing_AndUnstartedCoreRefuses()
    {
        var manager = new RecordingPrinterManager(Lpr("Gone", "1.0")) { HealthError = new InvalidOperationException("spooler stopped") };
        var core = await StartedCore(manager);

        var result = await core.ConfigureSystemPrinters([Lpr("New", "1.0")]);

        Assert.True(result.AnyPrinterConfigurationFailed);
        Assert.Empty(manager.Calls);
        var unstarted = new Core(NullLogger<Core>.Instance, manager, manager, new WindowsPlatformComparer());
        await Assert.ThrowsAsync<InvalidOperationException>(() => unstarted.ConfigureSystemPrinters([]));
    }

    [Theory]
    [InlineData("Name", null, "Name", null, true)]
    [InlineData("Queue1", "Office", "Queue2", "Office", true)]
    [InlineData("Office", "A", "Office", "B", false)]
    public void PrintersCompare_ByFriendlyNameBeforeName(string name1, string? friendly1, string name2, string? friendly2, bool equal)
    {
        var x = Lpr(name1, "1.0");
        var y = Lpr(name2, "1.0");
        x.FriendlyName = friendly1!;
        y.FriendlyName = friendly2!;

        Assert.Equal(equal, new PrinterInfoComparerExcludingConfig().Equals(x, y));
    }
}
