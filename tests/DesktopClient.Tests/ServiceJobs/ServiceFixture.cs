using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Ipc.Server;
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Service;
using DesktopClient.Service.Configuration;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using DesktopClient.Shared.Services.JobAuthenticationService;
using DesktopClient.Stubs.PrintServer;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Sellerex.Async;
using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// The service's classes joined as ServiceModule and Startup join them (without the printer driver
/// core, which refuses Linux), against the print server stand-in; the agent answers from here.
/// </summary>
public sealed class ServiceFixture : IAsyncDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("svc-jobs-").FullName;
    private readonly List<IStartableService> _started = [];

    public PrintServerHost Server { get; private set; } = null!;
    public IContainer Container { get; private set; } = null!;
    public TestAgent Agent { get; } = new();
    public string JobsFolder => Path.Combine(_folder, "Jobs");

    /// <param name="configure">Options the service's settings would give.</param>
    /// <param name="seed">Changes to the stand-in's seed.</param>
    public static async Task<ServiceFixture> StartAsync(Action<IServiceCollection>? configure = null, Action<JObject>? seed = null)
    {
        var fixture = new ServiceFixture();
        var seedJson = JObject.Parse(await File.ReadAllTextAsync(Path.Combine(AppContext.BaseDirectory, "print-server.seed.json")));
        seed?.Invoke(seedJson);
        var seedPath = Path.Combine(fixture._folder, "seed.json");
        await File.WriteAllTextAsync(seedPath, seedJson.ToString());
        fixture.Server = await PrintServerHost.StartAsync(seedPath, 0);

        var services = new ServiceCollection().AddLogging();
        services.AddHttpClients();
        services.Configure<StorageOptions>(o => o.DataApplicationFolder = fixture._folder);
        services.Configure<AppOptions>(o => (o.AppName, o.BrandedAppName, o.SoftwareId) = ("Print Client", "Print Client", "print-client"));
        services.Configure<ConnectionOptions>(o => (o.ServerAddress, o.ServerPort) = ("127.0.0.1", fixture.Server.Port));
        configure?.Invoke(services);

        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterModule<SharedModule>();
        builder.RegisterModule<IpcServerModule>();
        foreach (var section in new[] { "InitMessagingSection", "InitJobsSection", "InitServerConnectionInfoSection" })
        {
            typeof(ServiceModule).GetMethod(section, BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance)!.Invoke(new ServiceModule(), [builder]);
        }
        builder.RegisterType<SecureStorageFileProvider>().As<ISecuredStorageFileProvider>().SingleInstance();
        builder.RegisterType<Filestorage>().As<IStorageFileProvider>().SingleInstance();
        builder.RegisterType<ServerConfigurationProvider>().SingleInstance();
        builder.RegisterType<CacheManager>().SingleInstance();
        builder.RegisterType<NotificationProxy>();
        // The service registers the Windows or the macOS provider; this one runs anywhere.
        builder.RegisterType<HostnameProviderMac>().As<IHostnameProvider>();
        // The agent is another program: its side of the pipe answers from here.
        builder.RegisterInstance(new AgentProxy<IJobAuthenticateService>(fixture.Agent)).As<ICallerProxy<IJobAuthenticateService>>();
        builder.RegisterInstance(new AgentProxy<INotificationService>(fixture.Agent)).As<ICallerProxy<INotificationService>>();
        builder.RegisterInstance(new AgentProxy<ILocalJobService>(fixture.Agent)).As<ICallerProxy<ILocalJobService>>();
        fixture.Container = builder.Build();

        // The administrator trusted the server's certificate.
        fixture.Container.Resolve<ICertStoreService>().StoreCertificate(fixture.Server.Certificate);
        return fixture;
    }

    /// <summary>
    /// Starts the service's parts in PlatformService's order; they stop in reverse at dispose.
    /// </summary>
    public async Task StartServicesAsync(params System.Type[] types)
    {
        foreach (var type in types)
        {
            var service = (IStartableService)Container.Resolve(type);
            await service.StartAsync(default);
            _started.Add(service);
        }
    }

    /// <summary>
    /// A print job as the job processor hands it to the receiver (a file in the temp folder).
    /// </summary>
    public ReceiveJobResponse ReceiveJob(string queue, byte[] data, string name = "Report", string user = "alice")
    {
        var file = Path.GetTempFileName();
        File.WriteAllBytes(file, data);
        return Container.Resolve<JobManagerProvider>().ReceiveJob(new ReceiveJobParams(file, name, "PC", queue, user, data.Length, null));
    }

    public static async Task WaitUntilAsync(Func<bool> condition, int seconds = 15)
    {
        for (var end = DateTime.UtcNow.AddSeconds(seconds); !condition(); await Task.Delay(50))
        {
            Assert.True(DateTime.UtcNow < end, "Timed out waiting.");
        }
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var service in Enumerable.Reverse(_started))
        {
            await service.StopAsync(default);
        }
        await Container.DisposeAsync();
        await Server.DisposeAsync();
        Directory.Delete(_folder, true);
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public static byte[] PostScript() => Encoding.ASCII.GetBytes("%!PS-Adobe-3.0\n%%Pages: 1\n" + Guid.NewGuid() + "\nshowpage\n%%EOF\n");
}

/// <summary>
/// The agent's answers: job authorisation, fallback policy and printer choice, notifications.
/// </summary>
public sealed class TestAgent : IJobAuthenticateService, INotificationService, ILocalJobService
{
    public Func<SpoolJob, AuthorizationResult> Authorize { get; set; } = _ => new AuthorizationResult { Result = Result.UserRefusedJobs };
    public Func<LocalJob, PrintJobResponse> Policy { get; set; } = job => new PrintJobResponse { RejectReason = RejectReason.Ok, AccountReference = null, UserName = job.Sender };
    public Func<LocalJob, IEnumerable<Printer>, GetFallbackPrinterResponse> SelectPrinter { get; set; } = (_, _) => new GetFallbackPrinterResponse { Result = GetFallbackPrinterResult.Expired };
    public bool RetryAnswer { get; set; }
    public ConcurrentQueue<NotificationWithTranslationsKeys> Notifications { get; } = new();

    public Task<AuthorizationResult> AuthorizeJob(SpoolJob job) => Task.FromResult(Authorize(job));
    public Task<PrintJobResponse> PrintJobRequest(LocalJob localJob, ReleaseConditions releaseConditions) => Task.FromResult(Policy(localJob));
    public Task<GetFallbackPrinterResponse> GetFallbackPrinter(LocalJob localJob, IEnumerable<Printer> printers) => Task.FromResult(SelectPrinter(localJob, printers));
    public void SendNotification(NotificationWithTranslationsKeys notification) => Notifications.Enqueue(notification);
    public void SendNotification(Notification notification) => throw new NotSupportedException();

    public Task<bool> SendInteractiveNotification(NotificationWithTranslationsKeys notification)
    {
        Notifications.Enqueue(notification);
        return Task.FromResult(RetryAnswer);
    }

    public Task<bool> SendInteractiveNotification(InteractiveNotification notification) => throw new NotSupportedException();
}

/// <summary>
/// The service's side of the pipe to one agent, calling the agent object in process.
/// </summary>
public sealed class AgentProxy<T>(T agent) : ICallerProxy<T>
{
    public Task CallAsync(string clientName, Expression<Action<T>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        exp.Compile()(agent);
        return Task.CompletedTask;
    }

    public Task<TResult> CallAsync<TResult>(string clientName, Expression<Func<T, TResult>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default) => Task.FromResult(exp.Compile()(agent));
    public Task CallAsync(string clientName, Expression<Func<T, Task>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default) => exp.Compile()(agent);
    public Task<TResult> CallAsync<TResult>(string clientName, Expression<Func<T, Task<TResult>>> exp, TimeSpan? timeout = null, CancellationToken cancellationToken = default) => exp.Compile()(agent);
    public Task<Stream> CallAsyncStream(string clientName, Expression<Func<T, Stream>> exp, TimeSpan timeout = default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    public Task<Stream> CallAsyncStream(string clientName, Expression<Func<T, Task<Stream>>> exp, TimeSpan timeout = default, CancellationToken cancellationToken = default) => throw new NotSupportedException();
}

/// <summary>
/// A printer on a loopback port: RAW (the bytes until the sender closes) or, once given a certificate,
/// IPP over TLS (one HTTP POST, answered with successful-ok).
/// </summary>
public sealed class TestPrinter : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    public TestPrinter()
    {
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
        _ = AcceptAsync();
    }

    public System.Security.Cryptography.X509Certificates.X509Certificate2? Certificate { get; set; }
    public int Port { get; }
    public ConcurrentQueue<(string Head, byte[] Body)> Received { get; } = new();

    private async Task AcceptAsync()
    {
        while (true)
        {
            using var client = await _listener.AcceptTcpClientAsync();
            Stream stream = client.GetStream();
            if (Certificate == null)
            {
                using var raw = new MemoryStream();
                await stream.CopyToAsync(raw);
                Received.Enqueue(("", raw.ToArray()));
                continue;
            }
            await using var tls = new SslStream(stream);
            await tls.AuthenticateAsServerAsync(Certificate);
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n"))
            {
                head.Append((char)tls.ReadByte());
            }
            var length = int.Parse(head.ToString().Split("\r\n").First(l => l.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))[15..]);
            var body = new byte[length];
            await tls.ReadExactlyAsync(body);
            Received.Enqueue((head.ToString(), body));
            byte[] ipp = [1, 1, 0, 0, body[4], body[5], body[6], body[7], 3];
            await tls.WriteAsync(Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: application/ipp\r\nContent-Length: {ipp.Length}\r\nConnection: close\r\n\r\n").Concat(ipp).ToArray());
        }
    }

    public void Dispose() => _listener.Stop();
}
