using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// With the server offline a job goes to a fallback printer: the queue's own printer when it
/// has one, else the one the user picks; a policy rejection only tells the user.
/// </summary>
public class FallbackPrintingTests
{
    [Theory]
    [InlineData("Floor2", RejectReason.Ok, "Notification.Fallback.DirectPrintSuccess.Detail")]
    [InlineData("SecurePrint", RejectReason.Ok, "Notification.Fallback.DirectPrintSuccess.Detail")]
    [InlineData("Floor2", RejectReason.NotEnoughCreditOnAccount, "Notification.JobCantBePrinted.InsufficientCredit")]
    public async Task OfflineJobIsPrintedOnAFallbackPrinter(string queue, RejectReason policy, string notification)
    {
        using var device = new TestPrinter();
        // The seed's Floor2 queue prints on printer 1.
        var printer = new Printer { Id = 1, Name = "Floor2-Color", IpAddress = "127.0.0.1" };
        await using var service = await ServiceFixture.StartAsync(s => s.Configure<FallbackPrintingOptions>(o =>
            (o.Enabled, o.Printers, o.DevicePort) = (true, [printer], new DevicePort(PrintingProtocol.RAW, device.Port, null))));
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(JobManagerProvider), typeof(LocalJobManager)]);
        service.Agent.Authorize = job => new AuthorizationResult { Result = Result.ServerOffline, Username = "alice", Queue = job.Queue };
        service.Agent.Policy = job => new PrintJobResponse { RejectReason = policy, AccountReference = "credit-1", UserName = "alice" };
        service.Agent.SelectPrinter = (_, printers) => new GetFallbackPrinterResponse { Result = GetFallbackPrinterResult.DirectPrint, Printer = printers.Single() };
        var data = ServiceFixture.PostScript();

        service.ReceiveJob(queue, data);

        await ServiceFixture.WaitUntilAsync(() => !Directory.EnumerateFiles(service.JobsFolder, "*.prn*").Any());
        Assert.Equal(notification, service.Agent.Notifications.Single().BodyKey);
        await ServiceFixture.WaitUntilAsync(() => policy != RejectReason.Ok || !device.Received.IsEmpty);
        Assert.Equal(policy == RejectReason.Ok, device.Received.TryPeek(out var printed) && printed.Body.SequenceEqual(data));

        // The printed job is accounted as a local job once the server answers: statistics on its printer,
        // and one page at printer 1's prices charged to the account.
        var price = policy == RejectReason.Ok ? 25.0 - 0.14 : 25.0;
        JObject state = null!;
        await ServiceFixture.WaitUntilAsync(() =>
            Math.Abs((double)(state = service.Server.StateAsync().GetAwaiter().GetResult())["users"]![0]!["accounts"]![0]!["limits"]!["price"]! - price) < 0.001);
        Assert.Equal(policy == RejectReason.Ok ? [1] : [], state["statistics"]!.Select(s => (int)s["printerId"]!));
    }
}
