using Autofac;
using DesktopClient.Service;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.Upgrade.JobsUpgrade;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Jobs;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// Jobs the old client left in the data folder are taken over: kept jobs stored for release, local jobs accounted once.
/// The uninstaller's "uinstallcleanup" run deletes the server jobs of ready client-spooled jobs.
/// </summary>
public class UpgradeAndUninstallTests
{
    [Fact]
    public async Task OldJobsAreUpgradedAndTheLocalJobReportedOnce()
    {
        await using var service = await ServiceFixture.StartAsync(s => s.AddClientConfiguration().Configure<SpoolingJobsOptions>(o => o.Mode = JobSpoolingMode.StopBeforeSpooling));
        var oldJobs = Path.Combine(Path.GetDirectoryName(service.JobsFolder)!, "jobs");
        Directory.CreateDirectory(Path.Combine(oldJobs, "cfl"));
        Directory.CreateDirectory(Path.Combine(oldJobs, "dfl"));
        await File.WriteAllTextAsync(Path.Combine(oldJobs, "abc.spsjob"), new JObject
        {
            ["LocalJobId"] = "abc", ["HasJobData"] = false,
            ["ServerJobData"] = new JObject
            {
                ["Owner"] = "alice", ["Computer"] = "WS", ["Name"] = "Old.pdf", ["Size"] = 100, ["Timestamp"] = "2024-05-01T10:00:00",
                ["LocalPrinterName"] = "Office", ["AccountReference"] = "credit-1", ["JobInfo"] = new JObject { ["Version"] = 1, ["MonoCount"] = 3, ["Copies"] = 1 },
            },
        }.ToString());
        // Two jobs the old client kept for release: an LPR control file and its data.
        foreach (var id in new[] { "c1", "c2" })
        {
            var control = Path.Combine(oldJobs, "cfl", id + ".spsjob");
            var data = Path.Combine(oldJobs, "dfl", id + ".spsjob");
            await File.WriteAllTextAsync(control, $"HWS\nPalice\nJKept {id}\n");
            await File.WriteAllTextAsync(data, "%!PS\n");
            await File.WriteAllTextAsync(Path.Combine(oldJobs, id + ".spsjob"), new JObject
            {
                ["LocalJobId"] = id, ["HasJobData"] = true, ["SentToFennoNo"] = true,
                ["StoredCommand"] = new JObject
                {
                    ["CommandCode"] = 2, ["Queue"] = "SecurePrint",
                    ["SubCommands"] = new JArray(new JObject { ["CommandCode"] = 2, ["BackingDataFilePath"] = control }, new JObject { ["CommandCode"] = 3, ["BackingDataFilePath"] = data }),
                },
            }.ToString());
        }

        // An empty job file is dropped without holding up the others.
        await File.WriteAllTextAsync(Path.Combine(oldJobs, "empty.spsjob"), "");

        // PlatformService's order.
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(JobManagerProvider), typeof(JobsUpgrader), typeof(LocalJobManager)]);

        Assert.Empty(Directory.EnumerateFileSystemEntries(oldJobs));
        Assert.Equal(["c1.prn", "c2.prn"], Directory.EnumerateFiles(service.JobsFolder, "*.prn").Select(Path.GetFileName).Order());
        // The local job is accounted as alice's: charged to her credit and reported with its size.
        await ServiceFixture.WaitUntilAsync(() => !Directory.EnumerateFiles(service.JobsFolder, "*.MDC.local.json").Any());
        var state = await service.Server.StateAsync();
        // Three mono pages at the default price list's 0.1 + 0.05 each.
        Assert.Equal(25.0 - 0.45, (double)state["users"]![0]!["accounts"]![0]!["limits"]!["price"]!, 3);
        var reported = state["statistics"]!.Single()["jobs"]![0]!;
        Assert.Equal(("Old.pdf", 100), ((string?)reported["name"], (int)reported["size"]!));
    }

    [Fact]
    public async Task UninstallCleanupDeletesServerJobsOfReadyJobs()
    {
        await using var service = await ServiceFixture.StartAsync(services => services.AddTransient<UinstallerCleaner>());
        var storage = service.Container.Resolve<JobStorage>();
        // The upgraded job (Ready, no server id) is not on the server.
        foreach (var (serverId, state) in new (int?, JobState)[] { (102, JobState.Ready), (101, JobState.Pending), (null, JobState.Ready) })
        {
            var file = Path.GetTempFileName();
            storage.CreateJob(new SpoolJob { Name = "Report", Computer = "PC", Sender = "alice", ServerId = serverId, State = state, Queue = new Queue { Name = "secure" } }, file);
        }

        await service.Container.Resolve<UinstallerCleaner>().CleanupAsync();

        var jobs = (await service.Server.StateAsync())["jobs"]!.Select(j => (int)j["id"]!);
        Assert.Equal([101, 103], jobs);
    }
}
