using DesktopClient.PrintMonitor.MacOS;
using DesktopClient.PrintMonitor.MacOS.Ipp;
using System.Reflection;
using System.ServiceModel.Syndication;
using DesktopClient.PrintMonitor;
using Microsoft.Extensions.Logging.Abstractions;

namespace DesktopClient.Tests.PrintMonitor;

/// <summary>
/// The macOS monitor's IPP calls against Debian's CUPS.
/// </summary>
public class CupsIppTests(CupsFixture cups) : IClassFixture<CupsFixture>
{
    private static readonly NullLogger Logger = NullLogger.Instance;

    private static async Task<Printer?> GetPrinterAsync(params string[] monitoredPorts)
    {
        var monitor = new PrinterMonitor(Logger, monitoredPorts, new NotificationManager(Logger));
        await monitor.RefreshPrinterListAsync();
        return monitor.GetObservedPrinter(CupsFixture.Queue);
    }

    private static Job JobOf(uint id) =>
        Job.Parse(new SyndicationItem($"Print Job: {CupsFixture.Queue}-{id} (doc) pending", "", new Uri($"http://localhost:631/printers/{CupsFixture.Queue}")));

    /// <summary>
    /// The job-state CUPS reports (3 pending, 4 held, 7 canceled).
    /// </summary>
    private static async Task<int> JobStateAsync(Job job, Printer printer)
    {
        using var ipp = new SharpIpp.SharpIppClient();
        var response = await ipp.GetJobAttributesAsync(new SharpIpp.Models.GetJobAttributesRequest { PrinterUri = printer.PrinterUriSupported, JobId = (int)job.Id, RequestingUserName = Constants.RequestingUserName });
        return (int)response.Sections.SelectMany(s => s.Attributes).First(a => a.Name == "job-state").Value!;
    }

    [Theory]
    [InlineData(new string[0], true)]
    [InlineData(new[] { "lpmtest" }, true)]
    [InlineData(new[] { "other" }, false)]
    public async Task PrinterList_ObservesQueueByNamePrefix(string[] monitoredPorts, bool observed)
    {
        var printer = await GetPrinterAsync(monitoredPorts);

        Assert.Equal(observed, printer != null);
        if (observed)
        {
            Assert.Equal(new Uri($"ipp://localhost:631/printers/{CupsFixture.Queue}"), printer!.PrinterUriSupported);
            Assert.Equal("file", printer.ConnectionInterface);
            Assert.False(printer.IsLocalhostPrinter);
        }
    }

    /// <summary>
    /// Queues that print to this machine (such as the service's own IPP printer) are never observed.
    /// </summary>
    [Theory]
    [InlineData("ipp://localhost:8631/ipp/print", true)]
    [InlineData("socket://127.0.0.1:9100", true)]
    [InlineData("ipp://[::1]/ipp/print", true)]
    [InlineData("socket://printer.example:9100", false)]
    [InlineData("file:///dev/null", false)]
    [InlineData("hp:/usb/OfficeJet?serial=1", false)]
    public void DeviceUri_OnThisMachine_IsLocalhostPrinter(string deviceUri, bool localhost)
    {
        Assert.Equal(localhost, new Printer { DeviceUri = deviceUri }.IsLocalhostPrinter);
    }

    [Fact]
    public async Task JobApi_HoldsReadsReleasesAndCancelsJob()
    {
        var printer = (await GetPrinterAsync())!;
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, "local print monitoring");
        var job = JobOf(cups.SubmitJob(file));
        var jobApi = new JobApi(Logger);

        await jobApi.PauseJobAsync(job, printer);
        var held = await JobStateAsync(job, printer);
        var owner = (await jobApi.GetJobAttributes(job, printer)).JobOriginatingUserName;
        var document = await jobApi.GetJobFile(job, printer);
        await jobApi.ReleaseJob(job, printer);
        var released = await JobStateAsync(job, printer);
        await jobApi.CancelJob(job, printer);
        var canceled = await JobStateAsync(job, printer);

        Assert.Equal((4, "root"), (held, owner));
        Assert.Equal("local print monitoring", await File.ReadAllTextAsync(document));
        Assert.Equal(3, released);
        Assert.Equal(7, canceled);
        File.Delete(file);
        File.Delete(document);
    }

    [Fact]
    public async Task FailedRequests_ReturnNull()
    {
        var printer = (await GetPrinterAsync())!;
        var missingJob = JobOf(0);
        var missingPrinter = new Printer { PrinterUriSupported = new Uri("ipp://localhost:631/printers/NoSuchQueue") };

        Assert.NotNull(await PrinterApi.GetPrinterAttributeAsync(printer, Logger));
        Assert.Null(await PrinterApi.GetPrinterAttributeAsync(missingPrinter, Logger));
        Assert.Null(await new JobApi(Logger).GetJobAttributes(missingJob, printer));
        Assert.Null(await new JobApi(Logger).GetJobFile(missingJob, printer));
    }

    [Fact]
    public async Task JobSubscription_DeliversCupsNotificationsAsJobs()
    {
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, "held job");
        var monitor = new PrintJobMonitor(Logger, new NotificationManager(Logger));
        var received = new TaskCompletionSource<Job>();
        monitor.JobStateChanged += (_, job) =>
        {
            if (job.Name == Path.GetFileName(file)) received.TrySetResult(job);
        };
        await monitor.StartAsync();

        var id = cups.SubmitJob(file, held: true);
        var job = await received.Task.WaitAsync(TimeSpan.FromSeconds(15));
        monitor.Stop();

        Assert.Equal((id, CupsFixture.Queue, JobState.PendingHeld), (job.Id, job.PrinterName, job.State));
        File.Delete(file);
    }

    /// <summary>
    /// A job submitted as applications and lp submit it (Create-Job, then Send-Document: first seen held)
    /// is held and asked about; refused, it is cancelled and not accounted.
    /// </summary>
    [Fact]
    public async Task Monitor_CancelsRefusedJob()
    {
        var file = Path.GetTempFileName();
        await File.WriteAllTextAsync(file, "refused job");
        var asked = new TaskCompletionSource<ILocalPrintMonitoringJob>();
        var accounted = false;
        var monitor = new MacPrintMonitor(job =>
        {
            if (job.Name == Path.GetFileName(file)) asked.TrySetResult(job);
            return Task.FromResult(false);
        }, _ => accounted = true, Logger, null!, false, []);
        // StartAsync but for the cupsd.conf check, which would rewrite this machine's CUPS configuration.
        object? Part(string name) => typeof(MacPrintMonitor).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(monitor);
        await ((PrinterMonitor)Part("_printerMonitor")!).StartAsync();
        await ((PrintJobMonitor)Part("_printJobMonitor")!).StartAsync();

        var job = JobOf(cups.SubmitJob(file));
        var refused = await asked.Task.WaitAsync(TimeSpan.FromSeconds(15));
        var printer = (await GetPrinterAsync())!;
        for (var i = 0; i < 100 && await JobStateAsync(job, printer) != 7; i++) await Task.Delay(100);
        await monitor.StopAsync();

        Assert.Equal(job.Id, refused.Id);
        Assert.Equal(7, await JobStateAsync(job, printer));
        Assert.False(accounted);
        File.Delete(file);
    }
}
