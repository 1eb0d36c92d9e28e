using System.Linq.Expressions;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Ipc.Server;
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Service;
using DesktopClient.Service.Jobs.Lpr;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services.JobAuthenticationService;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Tests.Service;

/// <summary>
/// J1: a job sent over LPR (RFC 1179) reaches the JobManager that ServiceModule's jobs section joins.
/// </summary>
public sealed class LprJobTests : IAsyncLifetime
{
    private readonly string _dataFolder = Directory.CreateTempSubdirectory("svc012-").FullName;
    private readonly TestAgent _agent = new();
    private readonly int _port = FreePort();
    private IContainer _container = null!;

    private string JobsFolder => Path.Combine(_dataFolder, "Jobs");

    public async Task InitializeAsync()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddHttpClient();
        services.Configure<StorageOptions>(o => o.DataApplicationFolder = _dataFolder);
        services.Configure<LprOptions>(o => o.Port = (ushort)_port);

        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterModule<SharedModule>();
        builder.RegisterModule<IpcServerModule>();
        foreach (var section in new[] { "InitMessagingSection", "InitJobsSection", "InitServerConnectionInfoSection" })
        {
            typeof(ServiceModule).GetMethod(section, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.Invoke(new ServiceModule(), [builder]);
        }
        builder.RegisterType<NotificationProxy>();
        builder.RegisterType<SecureStorageFileProvider>().As<ISecuredStorageFileProvider>().SingleInstance();
        builder.RegisterType<Filestorage>().As<IStorageFileProvider>().SingleInstance();
        // The service registers the Windows or the macOS provider; this one runs anywhere.
        builder.RegisterType<HostnameProviderMac>().As<IHostnameProvider>();
        // The agent is another program: its side of the pipe answers from here.
        builder.RegisterInstance(_agent).As<ICallerProxy<IJobAuthenticateService>>();
        _container = builder.Build();

        await _container.Resolve<JobManagerProvider>().StartAsync(default);
        await _container.Resolve<LprServer>().StartAsync(default);
    }

    public async Task DisposeAsync()
    {
        _agent.Answer(Result.UserRefusedJobs);
        await _container.Resolve<LprServer>().StopAsync(default);
        await _container.Resolve<JobManagerProvider>().StopAsync(default);
        await _container.DisposeAsync();
        Directory.Delete(_dataFolder, true);
    }

    [Theory]
    [InlineData("Hclient\nPalice\nJReport\nldfA001client\nNreport.txt\n", "Report")]
    [InlineData("Hclient\nPalice\nldfA001client\nNreport.txt\n", "report.txt")]
    public async Task LprJobIsStoredAndQueuedToTheJobManager(string controlFile, string expectedName)
    {
        var data = Encoding.ASCII.GetBytes("%!PS\n" + Guid.NewGuid() + "\nshowpage\n");

        using (var lpr = await LprClient.ConnectAsync(_port, "secure"))
        {
            await lpr.SendFileAsync(2, "cfA001client", Encoding.ASCII.GetBytes(controlFile));
            await lpr.SendFileAsync(3, "dfA001client", data);
        }

        var job = await _agent.Authorizing.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.IsType<ServerSpoolManager>(_container.Resolve<JobManagerProvider>().JobManager);
        Assert.Equal(("alice", "secure", expectedName, JobState.Pending), (job.Sender, job.Queue.Name, job.Name, job.State));

        var prn = Path.Combine(JobsFolder, job.Uuid + ".prn");
        Assert.Equal(prn, job.File);
        Assert.Equal(data, await File.ReadAllBytesAsync(prn));
        var metadata = JObject.Parse(await File.ReadAllTextAsync(prn + ".MDC.json"));
        Assert.Equal((job.Uuid, expectedName, "secure", data.Length), ((string?)metadata["Uuid"], (string?)metadata["name"], (string?)metadata["Queue"]?["Name"], (int)metadata["size"]!));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task AbortedTransferLeavesNothingBehind(bool abortCommand)
    {
        var data = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N") + new string('x', 5000));

        using (var lpr = await LprClient.ConnectAsync(_port, "secure"))
        {
            await lpr.SendFileAsync(2, "cfA002client", Encoding.ASCII.GetBytes("Hclient\nPalice\nJReport\n"));
            if (abortCommand)
            {
                await lpr.SendFileAsync(3, "dfA002client", data);
                await lpr.SendLineAsync(1, "");
            }
            else
            {
                await lpr.SendPartOfFileAsync(3, "dfA002client", data, data.Length / 2);
            }
            await lpr.WaitForServerCloseAsync();
        }

        Assert.False(_agent.Authorizing.Task.IsCompleted);
        Assert.Empty(Directory.EnumerateFileSystemEntries(JobsFolder));
        var prefix = data.AsSpan(0, 32).ToArray();
        Assert.DoesNotContain(new DirectoryInfo(Path.GetTempPath()).EnumerateFiles().Where(f => f.Length is >= 32 and <= 5032),
            f => { try { return File.ReadAllBytes(f.FullName).AsSpan().StartsWith(prefix); } catch (IOException) { return false; } });
    }

    [Fact]
    public async Task JobLeftInUnknownStateIsQueuedAgainAsPendingAtStart()
    {
        var provider = _container.Resolve<JobManagerProvider>();
        await provider.StopAsync(default);
        var left = new SpoolJob { Uuid = "left", Name = "Report", Computer = "PC", Sender = "alice", Size = 1, State = JobState.Unknown,
            Queue = new Queue { Name = "secure" }, File = Path.Combine(JobsFolder, "left.prn") };
        await File.WriteAllTextAsync(left.File, "x");
        _container.Resolve<DesktopClient.Service.Jobs.Storage.JobStorage>().UpdateJobMetadata(left);

        await provider.StartAsync(default);

        var job = await _agent.Authorizing.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(("left", "alice", JobState.Pending), (job.Uuid, job.Sender, job.State));
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private sealed class TestAgent : IJobAuthenticateService, ICallerProxy<IJobAuthenticateService>
    {
        private readonly TaskCompletionSource<Result> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public TaskCompletionSource<SpoolJob> Authorizing { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        public void Answer(Result result) => _answer.TrySetResult(result);

        public async Task<AuthorizationResult> AuthorizeJob(SpoolJob job)
        {
            Authorizing.TrySetResult(job);
            return new AuthorizationResult { Result = await _answer.Task, Username = job.Sender, Queue = job.Queue };
        }

        public Task<TResult> CallAsync<TResult>(string clientName, Expression<Func<IJobAuthenticateService, Task<TResult>>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
            => exp.Compile()(this);

        public Task CallAsync(string clientName, Expression<Action<IJobAuthenticateService>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<TResult> CallAsync<TResult>(string clientName, Expression<Func<IJobAuthenticateService, TResult>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task CallAsync(string clientName, Expression<Func<IJobAuthenticateService, Task>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<Stream> CallAsyncStream(string clientName, Expression<Func<IJobAuthenticateService, Stream>> exp, TimeSpan timeout = default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<Stream> CallAsyncStream(string clientName, Expression<Func<IJobAuthenticateService, Task<Stream>>> exp, TimeSpan timeout = default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    /// <summary>
    /// The sending side of RFC 1179: each command line and each file (ended by a zero byte) is
    /// answered by one zero byte.
    /// </summary>
    private sealed class LprClient : IDisposable
    {
        private readonly TcpClient _client = new();
        private NetworkStream _stream = null!;

        public static async Task<LprClient> ConnectAsync(int port, string queue)
        {
            var lpr = new LprClient();
            await lpr._client.ConnectAsync(IPAddress.Loopback, port);
            lpr._stream = lpr._client.GetStream();
            await lpr.SendLineAsync(2, queue);
            return lpr;
        }

        public async Task SendLineAsync(byte code, string operands)
        {
            await _stream.WriteAsync(Encoding.ASCII.GetBytes((char)code + operands + "\n"));
            await ExpectAckAsync();
        }

        public async Task SendFileAsync(byte code, string name, byte[] content)
        {
            await SendLineAsync(code, $"{content.Length} {name}");
            await _stream.WriteAsync(content.Append((byte)0).ToArray());
            await ExpectAckAsync();
        }

        public async Task SendPartOfFileAsync(byte code, string name, byte[] content, int count)
        {
            await SendLineAsync(code, $"{content.Length} {name}");
            await _stream.WriteAsync(content.AsMemory(0, count));
            _client.Client.Shutdown(SocketShutdown.Send);
        }

        public async Task WaitForServerCloseAsync()
        {
            if (_client.Client.Connected)
            {
                try { _client.Client.Shutdown(SocketShutdown.Send); } catch (SocketException) { }
            }
            var buffer = new byte[16];
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            while (await _stream.ReadAsync(buffer, timeout.Token) > 0) { }
        }

        private async Task ExpectAckAsync()
        {
            var ack = new byte[1];
            Assert.Equal(1, await _stream.ReadAsync(ack));
            Assert.Equal(0, ack[0]);
        }

        public void Dispose() => _client.Dispose();
    }
}
