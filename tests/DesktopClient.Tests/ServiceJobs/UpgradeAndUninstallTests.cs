using Autofac;
using DesktopClient.Service;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.Upgrade.JobsUpgrade;
using DesktopClient.Shared.Models.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// J13: jobs the old client left in the data folder are taken over and accounted once.
/// J14: the uninstaller's "uinstallcleanup" run deletes the server jobs of ready client-spooled jobs.
/// </summary>
public class UpgradeAndUninstallTests
{
    [Fact]
    public async Task OldLocalJobIsUpgradedAndReportedOnce()
    {
        await using var service = await ServiceFixture.StartAsync();
        var oldJobs = Path.Combine(Path.GetDirectoryName(service.JobsFolder)!, "jobs");
        Directory.CreateDirectory(Path.Combine(oldJobs, "cfl"));
        await File.WriteAllTextAsync(Path.Combine(oldJobs, "abc.spsjob"), new JObject
        {
            ["LocalJobId"] = "abc", ["HasJobData"] = false,
            ["ServerJobData"] = new JObject
            {
                ["Owner"] = "alice", ["Computer"] = "WS", ["Name"] = "Old.pdf", ["Size"] = 100, ["Timestamp"] = "2024-05-01T10:00:00",
                ["LocalPrinterName"] = "Office", ["JobInfo"] = new JObject { ["Version"] = 1, ["MonoCount"] = 3, ["Copies"] = 1 },
            },
        }.ToString());

        // PlatformService's order.
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(JobManagerProvider), typeof(JobsUpgrader), typeof(LocalJobManager)]);

        Assert.Empty(Directory.EnumerateFileSystemEntries(oldJobs));
        await ServiceFixture.WaitUntilAsync(() => !Directory.EnumerateFiles(service.JobsFolder, "*.MDC.local.json").Any());
        var statistics = (await service.Server.StateAsync())["statistics"]!;
        Assert.Equal("Old.pdf", (string?)statistics.Single()["jobs"]![0]!["name"]);
    }

    [Fact]
    public async Task UninstallCleanupDeletesServerJobsOfReadyJobs()
    {
        await using var service = await ServiceFixture.StartAsync(services => services.AddTransient<UinstallerCleaner>());
        var storage = service.Container.Resolve<JobStorage>();
        foreach (var (serverId, state) in new[] { (102, JobState.Ready), (101, JobState.Pending) })
        {
            var file = Path.GetTempFileName();
            storage.CreateJob(new SpoolJob { Name = "Report", Computer = "PC", Sender = "alice", ServerId = serverId, State = state, Queue = new Queue { Name = "secure" } }, file);
        }

        await service.Container.Resolve<UinstallerCleaner>().CleanupAsync();

        var jobs = (await service.Server.StateAsync())["jobs"]!.Select(j => (int)j["id"]!);
        Assert.Equal([101, 103], jobs);
    }
}
