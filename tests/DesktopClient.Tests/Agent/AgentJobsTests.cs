using DesktopClient.Agent.Library;
using DesktopClient.Agent.Library.Jobs;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Ipc.Client;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Messages.Topics.JobListChanged;
using DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Newtonsoft.Json.Linq;
using PrinterDriverCore.Models;
using Sellerex.Algorithm;
using RestJob = DesktopClient.Shared.RestApi.Models.Jobs.Job;
using ServerJobState = DesktopClient.Shared.RestApi.Models.Jobs.JobState;
using Queue = DesktopClient.Shared.Models.Jobs.Queue;

namespace DesktopClient.Tests.Agent;

public class AgentJobsTests
{
    [Fact]
    public async Task CardSignIn_CreatesTheSession_WithAccountsProjectsAndPriceList()
    {
        await using var agent = await AgentHarness.StartAsync();

        var session = await agent.SwipeCardAsync("0123456789");

        Assert.NotNull(session);
        Assert.Equal("alice", session.User.Username);
        Assert.Equal(3, session.AccountsRepository.Accounts.Count);
        Assert.Equal(3, session.ProjectsRepository.Projects.Count);
        Assert.NotNull(session.User.PriceList);
        Assert.Same(session, agent.Resolve<UserSessionManager>().UserSession);
    }

    [Fact]
    public async Task HeldJobs_OneDeletedInTheWindow_TheOtherReleasedAfterItsScriptQuestion()
    {
        await using var agent = await AgentHarness.StartAsync();
        agent.Windows.ScriptAnswer = "CC-42";
        await agent.SwipeCardAsync("0123456789");

        // Job 102 sits on a queue that asks for an account and a project, so its window opens.
        var window = await agent.Windows.JobWindows.DequeueAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        Assert.Equal([102, 101], window.JobList.OfType<JobViewModel>().Select(job => job.Id));
        Assert.True(window.NeedAccountSelection && window.NeedProjectSelection && window.AllJobsSelected);
        Assert.False(window.PrintButtonEnabled);

        window.SearchProperty = SearchProperty.CodeOrName;
        window.SearchMode = SearchMode.Contains;
        window.ProjectSearch = "eng";
        await AgentHarness.WaitUntilAsync(() => !window.IsProjectsProcessing);
        Assert.Equal(["Engineering"], window.ProjectListDataSource.Data.Select(p => p.Name));

        window.SelectAllCommand.Execute(false);
        window.JobList.First().Selected = true;
        window.SelectionChangedCommand.Execute(null);
        window.DeleteCommand.Execute(null);

        // Job 101 needs only its script: it is released at once and its question answered.
        JArray jobs = [];
        for (var i = 0; i < 100 && !jobs.Any(job => (int)job["id"]! == 101 && (string?)job["state"] == "Ready"); i++)
        {
            await Task.Delay(50);
            jobs = (JArray)(await agent.ServerStateAsync())["jobs"]!;
        }
        Assert.DoesNotContain(jobs, job => (int)job["id"]! == 102 && (string?)job["state"] == "Paused");
        var released = jobs.Single(job => (int)job["id"]! == 101);
        Assert.Equal("Ready", (string?)released["state"]);
        Assert.Equal("CC-42", (string?)released["answers"]![0]!["q1"]!["code"]);
        Assert.Single(agent.Windows.Questions);
    }

    [Fact]
    public async Task LocalJob_IsValidated_AndTheChosenAccountReturned()
    {
        await using var agent = await AgentHarness.StartAsync(seed =>
        {
            seed["users"]![0]!["accounts"]![2]!.Remove();
            seed["jobs"] = new JArray();
        });
        await agent.SwipeCardAsync("0123456789");
        var validator = agent.Resolve<JobValidator>();

        var tooExpensive = await validator.ValidateJob(LocalRestJob(color: 0, mono: 600), ReleaseConditions.Authenticated);
        Assert.Equal(RejectReason.NotEnoughCreditOnAccount, tooExpensive.RejectReason);

        // Two credit accounts can pay: the user chooses one in the job window.
        var responseTask = agent.Resolve<ILocalJobService>().PrintJobRequest(
            new LocalJob { Name = "Letter.docx", JobInfo = new JobInfo { MonoCount = 2, Copies = 1, Paper = Paper.A4 } }, ReleaseConditions.Authenticated);
        var window = await agent.Windows.JobWindows.DequeueAsync(new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        window.SelectedAccount = window.AccountListDataSource.Data.Single(account => account.Reference == "externalAccount");
        window.PrintCommand.Execute(null);
        var response = await responseTask;
        Assert.Equal(RejectReason.Ok, response.RejectReason);
        Assert.Equal("externalAccount", response.AccountReference);
        Assert.Equal("alice", response.UserName);

        await agent.Resolve<UserSessionManager>().LogoutAsync();
        await agent.SwipeCardAsync("9876543210");
        var color = await validator.ValidateJob(LocalRestJob(color: 3, mono: 1), ReleaseConditions.Authenticated);
        Assert.Equal(RejectReason.NotAllowedColorPrintsByPolicy, color.RejectReason);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task SpoolJob_IsAuthorised_WithTheUserTokenOnlyWhenTheServerRequiresIt(bool required)
    {
        await using var agent = await AgentHarness.StartAsync(seed => seed["serverConfig"]!["ippsJobs"]!["ipp"]!["authenticationRequired"] = required);
        await agent.SwipeCardAsync("0123456789");

        var result = await agent.Resolve<IJobAuthenticateService>().AuthorizeJob(new SpoolJob { Uuid = "u1", Queue = new Queue { Name = "SecurePrint" } });

        Assert.Equal(Result.Ok, result.Result);
        Assert.Equal("alice", result.Username);
        Assert.Equal("ipps://127.0.0.1:8443/queues/SecurePrint", result.Queue.IppServerUrl.ToString());
        Assert.Equal(required, result.UserAccessToken != null);
        Assert.Equal(Result.AccessDenied, (await agent.Resolve<IJobAuthenticateService>().AuthorizeJob(new SpoolJob { Uuid = "u2", Queue = new Queue { Name = "Unknown" } })).Result);
    }

    [Fact]
    public async Task PublicSession_EndsOnceItsPendingJobsAreProcessed_EachJobCountedOnce()
    {
        // No held job opens a window, so no interaction stops the job tracking.
        await using var agent = await AgentHarness.StartAsync(seed => seed["jobs"] = new JArray());
        agent.JobService.MyJobs.AddRange([new SpoolJob { Uuid = "u1", Queue = new Queue { Name = "SecurePrint" } }, new SpoolJob { Uuid = "u2", Queue = new Queue { Name = "SecurePrint" } }]);
        await agent.SwipeCardAsync("0123456789");
        var ipc = (IpcClientDouble)agent.Resolve<IClient>();
        await AgentHarness.WaitUntilAsync(ipc.IsSubscribed<JobListChanged>);
        void Publish(int jobId, ServerJobState state) => ipc.Publish(new JobListChanged
        {
            UserId = 1,
            JobsStateChange = [new JobStateChanged { JobId = jobId, OwnerId = 1, NewState = state, Job = new() { QueueId = 1 } }],
        });

        // Job 201 is printed and then deleted; job 202 is still pending.
        Publish(201, ServerJobState.Ready);
        Publish(201, ServerJobState.Canceled);
        await Task.Delay(1000);
        Assert.NotNull(agent.Resolve<UserSessionManager>().UserSession);

        Publish(202, ServerJobState.Ready);
        await AgentHarness.WaitUntilAsync(() => agent.Resolve<UserSessionManager>().UserSession == null);
    }

    [Fact]
    public async Task Balances_PinAndDriverCapture()
    {
        await using var agent = await AgentHarness.StartAsync();
        var session = await agent.SwipeCardAsync("0123456789");

        var balances = session!.AccountsRepository.Balances.SelectMany(agent.Resolve<AccountConvertor>().ConvertBalance).ToList();
        var quota = Assert.IsType<QuotaBalanceViewModel>(balances.Single(b => b.Name == "Department quota"));
        Assert.Equal("Total pages", quota.SubItems.Single().Name);
        Assert.Equal("380", quota.SubItems.Single().Balance);
        Assert.StartsWith("120 of 500 pages used", quota.SubItems.Single().Tooltip);
        Assert.Contains(balances, b => b is CreditBalanceViewModel && b.Name == "Credit balance");

        Assert.True(await agent.Resolve<OperationsFactory>().CreateGeneratePinOperation(session.User).RunAsync(CancellationToken.None));
        var pin = (string)(await agent.ServerStateAsync())["users"]![0]!["pins"]![0]!;
        Assert.Contains(agent.Notifications, n => n.Title == "PIN generated" && n.Body == $"Your new PIN is {pin}");

        // Two printers with the same driver: the package goes up once, each configuration once.
        agent.DriverCore.Printers.AddRange([Printer("Office-1"), Printer("Office-2"), Printer("Unknown-port", PortType.Unknown)]);
        var capturer = agent.Resolve<IPrinterCapturer>();
        var printers = (await capturer.GetExportablePrinters()).ToList();
        Assert.Equal(["Office-1", "Office-2"], printers.Select(p => p.Name));

        var result = await capturer.CaptureAsync(printers.Select(p => new PrinterCaptureRequest("Office", "", p)), new Progress<CaptureProgress>());

        Assert.Equal(CaptureResultType.Success, result.Result);
        Assert.Equal(1, agent.Uploads["/api/v3/mdc/driverStore/packages"]);
        Assert.Equal(2, agent.Uploads["/api/v3/mdc/driverStore/configurations"]);
    }

    private static RestJob LocalRestJob(int color, int mono) => new()
    {
        Name = "local",
        PageCount = color + mono,
        ColorCount = color,
        MonoCount = mono,
        Color = color > 0,
        Copies = 1,
        Paper = Paper.A4,
        JobInfo = new JobInfo { ColorCount = color, MonoCount = mono, Copies = 1, Paper = Paper.A4 }
    };

    private static PrinterInfo Printer(string name, PortType portType = PortType.Raw) => new()
    {
        Name = name,
        PortInfo = new PortInfo { Queue = name, PortType = portType },
        PrinterDriverInfo = new PrinterDriverInfo { Model = "Generic PCL", Version = new Version(1, 2), Platform = "x64", Hash = HashValue.Parse("sha256:00") }
    };
}
