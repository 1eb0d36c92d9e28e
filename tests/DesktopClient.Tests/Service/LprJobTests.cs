using System.Net;
using System.Net.Sockets;
using System.Text;
using Autofac;
using DesktopClient.Service.Jobs.Lpr;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Services.JobAuthenticationService;
using DesktopClient.Tests.ServiceJobs;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.Service;

/// <summary>
/// A job sent over LPR (RFC 1179) reaches the JobManager that ServiceModule's jobs section joins.
/// </summary>
public sealed class LprJobTests : IAsyncLifetime
{
    private readonly int _port = ServiceFixture.FreePort();
    private readonly TaskCompletionSource<SpoolJob> _authorizing = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly TaskCompletionSource<Result> _answer = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private ServiceFixture _service = null!;

    private string JobsFolder => _service.JobsFolder;

    public async Task InitializeAsync()
    {
        _service = await ServiceFixture.StartAsync(services => services.Configure<LprOptions>(o => o.Port = (ushort)_port));
        // The agent holds its answer, so the job stays queued while the test looks at it.
        _service.Agent.Authorize = job =>
        {
            _authorizing.TrySetResult(job);
            return new AuthorizationResult { Result = _answer.Task.GetAwaiter().GetResult(), Username = job.Sender, Queue = job.Queue };
        };
        await _service.StartServicesAsync(typeof(JobManagerProvider), typeof(LprServer));
    }

    public async Task DisposeAsync()
    {
        _answer.TrySetResult(Result.UserRefusedJobs);
        await _service.DisposeAsync();
    }

    [Theory]
    [InlineData("Hclient\nPalice\nJReport\nldfA001client\nNreport.txt\n", "Report")]
    [InlineData("Hclient\nPalice\nldfA001client\nNreport.txt\n", "report.txt")]
    public async Task LprJobIsStoredAndQueuedToTheJobManager(string controlFile, string expectedName)
    {
        var data = Encoding.ASCII.GetBytes("%!PS\n" + Guid.NewGuid() + "\nshowpage\n");
        // A client that stays silent after its receive-job command does not hold up the others.
        using var idle = await LprClient.ConnectAsync(_port, "secure");

        using (var lpr = await LprClient.ConnectAsync(_port, "secure"))
        {
            await lpr.SendFileAsync(2, "cfA001client", Encoding.ASCII.GetBytes(controlFile));
            await lpr.SendFileAsync(3, "dfA001client", data);
        }

        var job = await _authorizing.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.IsType<ServerSpoolManager>(_service.Container.Resolve<JobManagerProvider>().JobManager);
        Assert.Equal(("alice", "secure", expectedName, JobState.Pending), (job.Sender, job.Queue.Name, job.Name, job.State));

        var prn = Path.Combine(JobsFolder, job.Uuid + ".prn");
        Assert.Equal(prn, job.File);
        Assert.Equal(data, await File.ReadAllBytesAsync(prn));
        var metadata = JObject.Parse(await File.ReadAllTextAsync(prn + ".MDC.json"));
        Assert.Equal((job.Uuid, expectedName, "secure", data.Length), ((string?)metadata["Uuid"], (string?)metadata["name"], (string?)metadata["Queue"]?["Name"], (int)metadata["size"]!));
    }

    [Fact]
    public async Task AbortedTransferLeavesNothingBehind()
    {
        var data = Encoding.ASCII.GetBytes(Guid.NewGuid().ToString("N") + new string('x', 5000));

        using (var lpr = await LprClient.ConnectAsync(_port, "secure"))
        {
            await lpr.SendFileAsync(2, "cfA002client", Encoding.ASCII.GetBytes("Hclient\nPalice\nJReport\n"));
            await lpr.SendFileAsync(3, "dfA002client", data);
            await lpr.SendLineAsync(1, "");
            await lpr.WaitForServerCloseAsync();
        }

        Assert.False(_authorizing.Task.IsCompleted);
        Assert.Empty(Directory.EnumerateFileSystemEntries(JobsFolder));
        var prefix = data.AsSpan(0, 32).ToArray();
        Assert.DoesNotContain(new DirectoryInfo(Path.GetTempPath()).EnumerateFiles().Where(f => f.Length is >= 32 and <= 5032),
            f => { try { return File.ReadAllBytes(f.FullName).AsSpan().StartsWith(prefix); } catch (IOException) { return false; } });
    }

    [Fact]
    public async Task JobLeftInUnknownStateIsQueuedAgainAsPendingAtStart()
    {
        var provider = _service.Container.Resolve<JobManagerProvider>();
        await provider.StopAsync(default);
        var left = new SpoolJob { Uuid = "left", Name = "Report", Computer = "PC", Sender = "alice", Size = 1, State = JobState.Unknown,
            Queue = new Queue { Name = "secure" }, File = Path.Combine(JobsFolder, "left.prn") };
        await File.WriteAllTextAsync(left.File, "x");
        _service.Container.Resolve<DesktopClient.Service.Jobs.Storage.JobStorage>().UpdateJobMetadata(left);

        await provider.StartAsync(default);

        var job = await _authorizing.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(("left", "alice", JobState.Pending), (job.Uuid, job.Sender, job.State));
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
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            Assert.Equal(1, await _stream.ReadAsync(ack, timeout.Token));
            Assert.Equal(0, ack[0]);
        }

        public void Dispose() => _client.Dispose();
    }
}
