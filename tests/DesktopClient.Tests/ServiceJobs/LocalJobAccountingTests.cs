using Autofac;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// LocalJobManager gives a local job its printer on the print server, then reports statistics
/// and charges the account (accepted job) or registers the rejected job.
/// </summary>
public class LocalJobAccountingTests
{
    [Theory]
    [InlineData(RejectReason.Ok)]
    [InlineData(RejectReason.NotEnoughCreditOnAccount)]
    public async Task LocalJobIsAccountedOnThePrintServer(RejectReason reason)
    {
        await using var service = await ServiceFixture.StartAsync();
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(LocalJobManager)]);
        var manager = service.Container.Resolve<LocalJobManager>();

        manager.EnqueueLocalJob(new LocalJob
        {
            Name = "Letter.docx", Sender = "alice", UserName = "alice", UserId = 1, Computer = "WS", Size = 1000, PrinterName = "Office",
            Source = LocalJobSource.Lpm, ReasonForRejection = reason, AccountReference = "credit-1",
            JobInfo = new JobInfo { Version = 1, Paper = Paper.A4, MonoCount = 10, ColorCount = 0, Copies = 1 },
        });

        await ServiceFixture.WaitUntilAsync(() => !Directory.EnumerateFiles(service.JobsFolder, "*.MDC.local.json").Any());

        var state = await service.Server.StateAsync();
        var printer = state["printers"]!.Single(p => (string?)p["name"] == "Office@" + service.Container.Resolve<IHostnameProvider>().Hostname());
        var alice = state["users"]!.Single(u => (int)u["id"]! == 1);
        if (reason == RejectReason.Ok)
        {
            // 10 mono A4 pages at the default list's 0.05 (printer 2 has no list of its own).
            Assert.Equal((int)printer["id"]!, (int)state["statistics"]!.Single()["printerId"]!);
            Assert.Equal(25.0 - 0.5, (double)alice["accounts"]![0]!["limits"]!["price"]!, 3);
            Assert.Empty(state["localJobs"]!);
            Assert.Empty(state["paymentSessions"]!);
        }
        else
        {
            var local = (JObject)state["localJobs"]!.Single();
            Assert.Equal(((int)printer["id"]!, (int)reason), ((int)local["printerId"]!, (int)local["reasonForRejection"]!));
            Assert.Empty(state["statistics"]!);
            Assert.Equal(25.0, (double)alice["accounts"]![0]!["limits"]!["price"]!);
        }
    }

    [Fact]
    public async Task LocalJobWithoutJobInfoIsStillReported()
    {
        await using var service = await ServiceFixture.StartAsync();
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(LocalJobManager)]);

        service.Container.Resolve<LocalJobManager>().EnqueueLocalJob(new LocalJob
        {
            Name = "Scan.pdf", Sender = "alice", UserName = "alice", UserId = 1, Computer = "WS", Size = 1000, PrinterName = "Office",
            Source = LocalJobSource.Lpm, AccountReference = "credit-1",
        });

        await ServiceFixture.WaitUntilAsync(() => !Directory.EnumerateFiles(service.JobsFolder, "*.MDC.local.json").Any());
        Assert.Equal("Scan.pdf", (string?)(await service.Server.StateAsync())["statistics"]!.Single()["jobs"]![0]!["name"]);
    }
}
