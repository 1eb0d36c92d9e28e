using System.Net;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.JobProcessor.Exceptions;
using DesktopClient.Service.JobProcessor.JobParser;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using DesktopClient.Tests.ServiceJobs;
using Sellerex.Options;

namespace DesktopClient.Tests.JobProcessor;

public class JobProcessorTests
{
    private sealed class Receiver : IJobReceiver
    {
        public List<(ReceiveJobParams Job, byte[] Content)> Jobs { get; } = [];

        public ReceiveJobResponse ReceiveJob(ReceiveJobParams createJobParams)
        {
            Jobs.Add((createJobParams, File.ReadAllBytes(createJobParams.JobFile)));
            File.Delete(createJobParams.JobFile);
            return new ReceiveJobResponse(Jobs.Count);
        }
    }

    private static IContainer Build(int ippPort = 0, IJobReceiver? receiver = null)
    {
        var services = new ServiceCollection().AddLogging();
        services.Configure<JobProcessorStartOptions>(o => o.IppServerUrl = new Uri($"ipp://127.0.0.1:{ippPort}/dc/ipp/"));
        services.Configure<JobProcessorDynamicOptions>(o => o.IppPrinters = [new IppPrinter(7, "office")]);
        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterModule<JobProcessorModule>();
        builder.RegisterGeneric(typeof(OptionsMonitorExtended<>)).SingleInstance();
        builder.RegisterInstance(receiver ?? new Receiver()).As<IJobReceiver>();
        return builder.Build();
    }

    private static void Attribute(MemoryStream s, byte tag, string name, string value)
    {
        byte[] n = Encoding.UTF8.GetBytes(name), v = Encoding.UTF8.GetBytes(value);
        s.Write([tag, (byte)(n.Length >> 8), (byte)n.Length]);
        s.Write(n);
        s.Write([(byte)(v.Length >> 8), (byte)v.Length]);
        s.Write(v);
    }

    [Fact]
    public async Task IppPrintJob_ReachesReceiverWithQueueAndFile()
    {
        int port = ServiceFixture.FreePort();
        var receiver = new Receiver();
        using var container = Build(port, receiver);
        var manager = container.Resolve<IJobProcessorManager>();
        await manager.StartAsync(default);
        try
        {
            string url = $"http://127.0.0.1:{port}/dc/ipp/office";
            var ipp = new MemoryStream();
            ipp.Write([1, 1, 0, 2, 0, 0, 0, 1, 1]);
            Attribute(ipp, 0x47, "attributes-charset", "utf-8");
            Attribute(ipp, 0x48, "attributes-natural-language", "en");
            Attribute(ipp, 0x45, "printer-uri", url);
            Attribute(ipp, 0x42, "requesting-user-name", "alice");
            Attribute(ipp, 0x42, "job-name", "report");
            ipp.WriteByte(3);
            ipp.Write("%!PS\nshowpage\n"u8);
            var content = new ByteArrayContent(ipp.ToArray());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/ipp");

            using var http = new HttpClient();
            byte[] answer = await (await http.PostAsync(url, content)).Content.ReadAsByteArrayAsync();

            Assert.Equal(0, answer[2] << 8 | answer[3]);
            var (job, bytes) = Assert.Single(receiver.Jobs);
            Assert.Equal(("office", "alice", "report", 14L), (job.Queue, job.Username, job.Name, job.Size));
            Assert.Equal("%!PS\nshowpage\n"u8.ToArray(), bytes);
        }
        finally
        {
            await manager.StopAsync(default);
        }
    }

    [Fact]
    public void SendJob_Raw_DeliversBytesToPrinter()
    {
        var printer = new TcpListener(IPAddress.Loopback, 0);
        printer.Start();
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "raw job data");
        try
        {
            using var container = Build();
            var factory = container.Resolve<ISenderParamsFactory>();
            container.Resolve<ISenderProxy>().SendJob(factory.Raw(file, "127.0.0.1", ((IPEndPoint)printer.LocalEndpoint).Port));

            using var client = printer.AcceptTcpClient();
            Assert.Equal("raw job data", new StreamReader(client.GetStream()).ReadToEnd());
        }
        finally
        {
            printer.Stop();
            File.Delete(file);
        }
    }

    [Fact]
    public void SendJob_ClosedPort_ThrowsRecoverable()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "data");
        try
        {
            using var container = Build();
            var senderParams = container.Resolve<ISenderParamsFactory>().Raw(file, "127.0.0.1", ServiceFixture.FreePort());

            var ex = Assert.Throws<JobProcessorException>(() => container.Resolve<ISenderProxy>().SendJob(senderParams));
            Assert.False(ex.Unrecoverable);
        }
        finally
        {
            File.Delete(file);
        }
    }

    [Fact]
    public void ParseWithMetadata_CountsPostScriptPagesAndCopies()
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, "%!PS-Adobe-3.0\n%%Pages: 2\n/#copies 3 def\n%%Page: 1 1\nshowpage\n%%Page: 2 2\nshowpage\n%%EOF\n");
        using var container = Build();
        string metadata = container.Resolve<IJobParser>().ParseWithMetadata(file, out JobInfo jobInfo);
        try
        {
            Assert.True(File.Exists(metadata));
            Assert.Equal((2, 3, false), (jobInfo.PageCounts, jobInfo.Copies, jobInfo.Color));
        }
        finally
        {
            File.Delete(metadata);
            File.Delete(file);
        }
    }

    [Theory]
    [InlineData(999, null)]
    [InlineData(101, true)]
    public void EnsureSuccessResult_MapsResultCodes(int result, bool? unrecoverable)
    {
        var response = JsonConvert.DeserializeObject<JobProcessorResponse>($"{{\"result\":{result},\"data\":{{\"message\":\"m\"}}}}")!;

        var ex = Record.Exception(response.EnsureSuccessResult);

        Assert.Equal(unrecoverable, (ex as JobProcessorException)?.Unrecoverable);
    }
}
