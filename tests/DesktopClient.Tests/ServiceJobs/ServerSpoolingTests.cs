using System.Text;
using Autofac;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Microsoft.Extensions.DependencyInjection;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// Server spooling. A received job is authorised by the agent, sent over IPPS to the queue's
/// URL and deleted locally; refusal, unknown or offline queue and an offline server take their branch.
/// </summary>
public class ServerSpoolingTests
{
    private static async Task<(ServiceFixture Service, Queue Queue)> StartAsync(TestPrinter ipps, bool fallback = false)
    {
        var service = await ServiceFixture.StartAsync(s => s.Configure<FallbackPrintingOptions>(o => o.Enabled = fallback),
            seed => seed["queues"]![0]!["protocolsOptions"]!["ipps"]!["url"] = $"ipps://127.0.0.1:{ipps.Port}/queues/SecurePrint");
        ipps.Certificate = service.Server.Certificate;
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(JobManagerProvider)]);
        var queue = (await service.Container.Resolve<RestClientApiV3PrintServer>().GetQueues(default)).Queues.Single(q => q.Name == "SecurePrint");
        return (service, new Queue { Name = queue.Name, IppServerUrl = queue.ProtocolsOptions.Ipps.Url });
    }

    [Fact]
    public async Task AuthorisedJobIsSentOverIppsAndDeletedLocally()
    {
        using var ipps = new TestPrinter();
        var (service, queue) = await StartAsync(ipps);
        await using var _ = service;
        service.Agent.Authorize = job => new AuthorizationResult { Result = Result.Ok, Username = "alice", Queue = queue, UserAccessToken = "user-token" };
        var data = ServiceFixture.PostScript();

        service.ReceiveJob("SecurePrint", data, "Report");

        await ServiceFixture.WaitUntilAsync(() => !ipps.Received.IsEmpty && !Directory.EnumerateFiles(service.JobsFolder).Any());
        var (head, body) = ipps.Received.Single();
        Assert.StartsWith("POST /queues/SecurePrint HTTP/1.1", head);
        Assert.Contains("Authorization: Bearer user-token", head);
        Assert.Contains("requesting-user-name\0\u0005alice", Encoding.Latin1.GetString(body));
        Assert.Equal(data, body[^data.Length..]);
    }

    [Theory]
    [InlineData(Result.UserRefusedJobs, false, null)]
    [InlineData(Result.AccessDenied, false, "Notification.JobCantBePrinted.UnknownQueueOrNoRights")]
    [InlineData(Result.OfflineQueue, false, "Notification.JobCantBePrinted.QueueOffline")]
    [InlineData(Result.ServerOffline, true, "Notification.FallbackPrintingFailed.NoPrintersAvailable")]
    [InlineData(Result.Ok, false, "Notification.RetrySendJobToServer.Detail")]
    public async Task JobTakesItsBranchAndIsDeleted(Result answer, bool fallback, string? notification)
    {
        using var ipps = new TestPrinter();
        var (service, queue) = await StartAsync(ipps, fallback);
        await using var _ = service;
        // The server is offline for the IPPS send.
        ipps.Dispose();
        service.Agent.Authorize = job => new AuthorizationResult { Result = answer, Username = "alice", Queue = queue };

        service.ReceiveJob("SecurePrint", ServiceFixture.PostScript());

        await ServiceFixture.WaitUntilAsync(() => !Directory.EnumerateFiles(service.JobsFolder).Any());
        Assert.Equal(notification, service.Agent.Notifications.SingleOrDefault()?.BodyKey);
    }
}
