using Autofac;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Messaging.Client;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Messages;
using CommandResult = DesktopClient.Shared.Models.Messages.Commands.CommandResult;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// Client spooling. A job is kept here, registered on the server, and released to a printer
/// when the server sends the release command over the WebSocket.
/// </summary>
public class ClientSpoolingTests
{
    private static Task<ServiceFixture> StartAsync(int maxSizeOfJobsInMB = 1000) =>
        ServiceFixture.StartAsync(s => s.AddClientConfiguration().Configure<SpoolingJobsOptions>(o => (o.Mode, o.MaxSizeOfJobsInMB) = (JobSpoolingMode.StopBeforeSpooling, maxSizeOfJobsInMB)));

    [Theory]
    [InlineData(true, false, CommandResult.Ok)]
    [InlineData(false, false, CommandResult.ErrorRetry)]
    [InlineData(true, true, CommandResult.Ok)]
    public async Task ReleaseCommandSendsTheKeptJobToThePrinter(bool printerOnline, bool keepOnPrivateQueue, CommandResult expected)
    {
        using var printer = new TestPrinter();
        await using var service = await StartAsync();
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(WebSocketClientsManager), typeof(CommandClient), typeof(JobManagerProvider)]);
        SpoolJob? received = null;
        service.Agent.Authorize = job => new AuthorizationResult { Result = Result.Ok, Username = "alice", Queue = (received = job).Queue };
        var data = ServiceFixture.PostScript();
        service.ReceiveJob("SecurePrint", data);
        JToken? serverJob = null;
        await ServiceFixture.WaitUntilAsync(() => (serverJob = service.Server.StateAsync().Result["jobs"]!.FirstOrDefault(j => (string?)j["externalId"] == received?.Uuid)) != null
            && service.Server.ControlAsync("clients").Result.Any(c => c["hello"]!.HasValues));
        if (!printerOnline)
        {
            printer.Dispose();
        }

        var command = await service.Server.ControlAsync("command", new JObject
        {
            ["type"] = WellKnownCommands.ReleaseClientSpoolingJob,
            ["params"] = new JObject
            {
                ["job"] = new JObject { ["id"] = serverJob!["id"], ["uuid"] = received!.Uuid, ["keepForReprint"] = keepOnPrivateQueue },
                ["printer"] = new JObject { ["ip"] = "127.0.0.1", ["port"] = printer.Port },
                ["queue"] = new JObject { ["name"] = "SecurePrint", ["protocol"] = "RAW", ["private"] = keepOnPrivateQueue },
            },
        });

        Assert.Equal(expected, Enum.Parse<CommandResult>((string)command["response"]!["data"]!["commandResult"]!));
        // The printer keeps what it read once the sender has closed the connection.
        if (printerOnline)
        {
            await ServiceFixture.WaitUntilAsync(() => !printer.Received.IsEmpty);
        }
        var kept = Directory.EnumerateFiles(service.JobsFolder, received.Uuid + ".prn").Any();
        Assert.Equal((printerOnline, !printerOnline || keepOnPrivateQueue), (printer.Received.TryPeek(out var printed) && printed.Body.SequenceEqual(data), kept));
    }

    [Theory]
    [InlineData(1000, 10, 1024)]
    [InlineData(1, 0, 600 * 1024)]
    public async Task StoredJobsPastExpiryOrOverTheStorageLimitAreDeletedOldestFirst(int maxSizeOfJobsInMB, int daysOld, int size)
    {
        await using var service = await StartAsync(maxSizeOfJobsInMB);
        var storage = service.Container.Resolve<JobStorage>();
        SpoolJob Store(int serverId, DateTime created)
        {
            var job = new SpoolJob { Uuid = Guid.NewGuid().ToString(), ServerId = serverId, Name = "Report", Computer = "PC", Sender = "alice", UserName = "alice",
                Size = size, State = JobState.Ready, Created = created, Queue = new Queue { Name = "SecurePrint" } };
            job.File = Path.Combine(service.JobsFolder, job.Uuid + ".prn");
            File.WriteAllText(job.File, "%!PS\n");
            storage.UpdateJobMetadata(job);
            return job;
        }
        var old = Store(101, DateTime.Now.AddDays(-daysOld).AddHours(-2));
        var recent = Store(102, DateTime.Now.AddHours(-1));

        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(WebSocketClientsManager), typeof(JobManagerProvider)]);

        await ServiceFixture.WaitUntilAsync(() => !Directory.EnumerateFiles(service.JobsFolder, old.Uuid + "*").Any());
        Assert.Equal(2, Directory.EnumerateFiles(service.JobsFolder, recent.Uuid + "*").Count());
        Assert.Equal([102, 103], (await service.Server.StateAsync())["jobs"]!.Select(j => (int)j["id"]!));
    }
}
