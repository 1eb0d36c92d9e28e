using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Agent.Library;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Ipc.Client;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Ipc.Common;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Services;
using DesktopClient.Stubs.PrintServer;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Nito.AsyncEx;
using PrinterDriverCore;
using PrinterDriverCore.Models;
using PrinterDriverCore.Printers;
using Sellerex.Algorithm;

namespace DesktopClient.Tests.Agent;

/// <summary>
/// The agent as LibraryModule and SharedModule join it, against the print-server stand-in; the
/// service's side of the IPC and the UI are test doubles.
/// </summary>
public sealed class AgentHarness : IAsyncDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("agent-").FullName;

    public PrintServerHost Server { get; private set; } = null!;
    public IContainer Container { get; private set; } = null!;
    public TestWindows Windows { get; } = new();
    public List<Notification> Notifications { get; } = [];
    public List<string> Dialogs { get; } = [];
    public List<string> Log { get; } = [];
    public ConcurrentDictionary<string, int> Uploads { get; } = new();
    public PrinterDriverCoreDouble DriverCore { get; } = new();
    public JobServiceDouble JobService { get; } = new();

    public static async Task<AgentHarness> StartAsync(Action<JObject>? editSeed = null)
    {
        var harness = new AgentHarness();
        await harness.InitializeAsync(editSeed);
        return harness;
    }

    private async Task InitializeAsync(Action<JObject>? editSeed)
    {
        var seed = JObject.Parse(File.ReadAllText(FindSeed()));
        editSeed?.Invoke(seed);
        var seedPath = Path.Combine(_folder, "seed.json");
        File.WriteAllText(seedPath, seed.ToString());
        Server = await PrintServerHost.StartAsync(seedPath);

        var userFolder = Directory.CreateDirectory(Path.Combine(_folder, "user")).FullName;
        var dataFolder = Directory.CreateDirectory(Path.Combine(_folder, "data")).FullName;
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["General:AppName"] = "Desktop Client",
            ["General:Brand"] = "Acme",
            ["General:BrandedAppName"] = "Acme Desktop Client",
            ["General:SoftwareId"] = "mdc-test",
            ["General:ClientMode"] = "Public",
            ["Lpm:AccountingMode"] = "Immediate",
            ["Jobs:ClientSpooling"] = "false",
        }).Build();

        var services = new ServiceCollection();
        services.AddLogging(logging => logging.AddProvider(new LogRecorder(Log)));
        services.AddHttpClients();
        services.AddHttpClient("upload").AddHttpMessageHandler(() => new CountingHandler(Uploads));
        services.ConfigureMdcOptions(config, userFolder, dataFolder, Path.Combine(dataFolder, "config.ini"));

        var builder = new ContainerBuilder();
        builder.RegisterModule<LibraryModule>();
        builder.RegisterModule<SharedModule>();
        builder.RegisterType<TranslationProvider>().As<ITranslationProvider>().SingleInstance();

        // The service's side of the IPC.
        var connectionInfo = new ConnectionInfo("127.0.0.1", Server.Port);
        builder.RegisterType<IpcClientDouble>().As<IClient>().SingleInstance();
        builder.RegisterGeneric(typeof(CallerProxyDouble<>)).As(typeof(ICallerProxy<>));
        builder.Register(c => new ConfigurationServiceDouble(c.Resolve<Func<RestClientApiV3PrintServer>>(), connectionInfo)).As<IConfigurationService>().SingleInstance();
        builder.RegisterInstance(new MessagingServiceDouble()).As<IMessagingService>();
        builder.RegisterInstance(new PlatformServiceDouble()).As<IPlatformService>();
        builder.RegisterInstance(JobService).As<IJobService>();
        builder.RegisterType<CertStoreProvider>().As<ICertStoreService>().SingleInstance();
        builder.RegisterInstance(DriverCore).As<IPrinterDriverCoreService>();

        // The UI.
        builder.RegisterInstance(new HostnameProviderDouble()).As<IHostnameProvider>();
        builder.RegisterInstance(Windows).As<IWindowsFactory>();
        builder.RegisterInstance(new InlineUiThread()).As<IUiThreadProvider>();
        builder.RegisterInstance(new DialogsDouble(Dialogs)).As<IDialogBoxProvider>();
        builder.RegisterInstance(new TrayIconDouble()).As<ITrayIconService>();
        builder.RegisterType<ThemeDouble>().As<ThemeProvider>();
        builder.RegisterType<LogoDouble>().As<LogoProvider>().SingleInstance();
        builder.Register(c => new NotificationsDouble(Notifications, c.Resolve<UserSessionManager>(), c.Resolve<IServerMessagesProxy<IPrintServerMessagingClient>>(), c.Resolve<IHostnameProvider>()))
            .As<NotificationProvider>().SingleInstance();

        builder.Populate(services);
        Container = builder.Build();

        // The user trusted the stand-in's self-signed certificate before.
        Container.Resolve<ICertStoreService>().StoreCertificate(Server.Certificate);

        await Container.Resolve<CoreService>().StartAsync(CancellationToken.None);
        await WaitUntilAsync(() => Resolve<ConnectionService>().Connected);
    }

    public T Resolve<T>() where T : notnull => Container.Resolve<T>();

    /// <summary>
    /// Swipes the card on the login window, as the card reader types it.
    /// </summary>
    public async Task<UserSession?> SwipeCardAsync(string card)
    {
        var finished = new AsyncManualResetEvent();
        var context = new LoginContext(finished, CancellationToken.None);
        using var scope = Container.BeginLifetimeScope();
        using var login = scope.Resolve<LoginViewModel>(TypedParameter.From<LoginContextBase>(context));

        foreach (var key in card + "\r")
        {
            await login.OnKeyDownAsync(new KeyEventArgs(key));
        }

        await WaitUntilAsync(() => finished.IsSet || Dialogs.Count > 0);
        Assert.True(finished.IsSet, string.Join(Environment.NewLine, Dialogs.Concat(Log)));
        return context.UserSession;
    }

    public async Task<JObject> ServerStateAsync()
    {
        using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == Server.Certificate.Thumbprint };
        using var client = new HttpClient(handler);
        return JObject.Parse(await client.GetStringAsync($"{Server.BaseAddress}/control/state"));
    }

    public static async Task WaitUntilAsync(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }
        Assert.True(condition());
    }

    public async ValueTask DisposeAsync()
    {
        await Resolve<UserSessionManager>().LogoutAsync();
        await Resolve<CoreService>().StopAsync();
        Container.Dispose();
        await Server.DisposeAsync();
        Directory.Delete(_folder, true);
    }

    private static string FindSeed([System.Runtime.CompilerServices.CallerFilePath] string source = "")
    {
        return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(source)!, "..", "..", "..", "stubs", "PrintServer", "seed.json"));
    }

    private sealed class LogRecorder(List<string> log) : Microsoft.Extensions.Logging.ILoggerProvider, Microsoft.Extensions.Logging.ILogger
    {
        public Microsoft.Extensions.Logging.ILogger CreateLogger(string categoryName) => this;
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;
        public bool IsEnabled(Microsoft.Extensions.Logging.LogLevel logLevel) => logLevel >= Microsoft.Extensions.Logging.LogLevel.Warning;
        public void Log<TState>(Microsoft.Extensions.Logging.LogLevel logLevel, Microsoft.Extensions.Logging.EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;
            lock (log)
            {
                log.Add($"{logLevel}: {formatter(state, exception)} {exception}");
            }
        }
        public void Dispose() { }
    }

    private sealed class CountingHandler(ConcurrentDictionary<string, int> counts) : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            counts.AddOrUpdate(request.RequestUri!.AbsolutePath, 1, (_, n) => n + 1);
            return base.SendAsync(request, cancellationToken);
        }
    }
}

/// <summary>
/// The named-pipe client, connected to a service that is always there; the test publishes what the
/// service would relay to a subscription.
/// </summary>
public sealed class IpcClientDouble : IClient
{
    public event EventHandler? Connected;
    public event EventHandler? Disconnected;
    public event EventHandler<IMessage>? MessageReceived;

    public bool IsConnected { get; private set; }

    public void Connect()
    {
        IsConnected = true;
        Connected?.Invoke(this, EventArgs.Empty);
    }

    public void Disconnect()
    {
        IsConnected = false;
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    private readonly ConcurrentDictionary<string, string> _subscriptionTypes = new();

    public bool IsSubscribed<T>() => _subscriptionTypes.Values.Contains(typeof(T).FullName);

    public void Publish<T>(T payload)
    {
        foreach (var (id, _) in _subscriptionTypes.Where(subscription => subscription.Value == typeof(T).FullName))
        {
            MessageReceived?.Invoke(this, new DesktopClient.Ipc.Common.Streams.StringMessage
            {
                Message = Newtonsoft.Json.JsonConvert.SerializeObject(new DesktopClient.Ipc.Common.Messaging.Publish { SubscriptionId = id, Payload = Newtonsoft.Json.JsonConvert.SerializeObject(payload) }),
                Metadata = new DesktopClient.Ipc.Common.Messaging.PublishMetadata(),
            });
        }
    }

    public Task SendAsync(string message, Dictionary<string, object> metadata, CancellationToken cancellationToken = default)
    {
        if (DesktopClient.Ipc.Common.Helpers.MetadataHelper.ExtractMessageType(metadata) == MessageType.Subscribe)
        {
            var subscribe = JObject.Parse(message);
            _subscriptionTypes[(string)subscribe["Uuid"]!] = ((string)subscribe["EventType"]!).Split(',')[0];
        }
        return Task.CompletedTask;
    }
}

/// <summary>
/// Calls go straight to the service double registered for the interface.
/// </summary>
public sealed class CallerProxyDouble<T>(T service) : ICallerProxy<T>
{
    public void Call(Expression<Action<T>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => exp.Compile()(service);
    public TResult Call<TResult>(Expression<Func<T, TResult>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => exp.Compile()(service);
    public Task CallAsync(Expression<Action<T>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => Task.Run(() => exp.Compile()(service));
    public Task<TResult> CallAsync<TResult>(Expression<Func<T, TResult>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => Task.Run(() => exp.Compile()(service));
    public Task CallAsync(Expression<Func<T, Task>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => exp.Compile()(service);
    public Task<TResult> CallAsync<TResult>(Expression<Func<T, Task<TResult>>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => exp.Compile()(service);
    public Task<Stream> CallAsyncStream(Expression<Func<T, Task<Stream>>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => exp.Compile()(service);
    public Task<Stream> CallAsyncStream(Expression<Func<T, Stream>> exp, TimeSpan timeout = new(), CancellationToken cancellationToken = new()) => Task.Run(() => exp.Compile()(service));
}

/// <summary>
/// The service reads the server configuration from the print server, as the real one does.
/// </summary>
public sealed class ConfigurationServiceDouble(Func<RestClientApiV3PrintServer> restClient, ConnectionInfo connectionInfo) : IConfigurationService
{
    public Task<ServerConfig> GetServerConfigAsync() => restClient().GetServerConfig();
    public Task<CompatiblityCheckResult> IsServerCompatibleAsync() => Task.FromResult(new CompatiblityCheckResult(true, new Version(10, 0)));
    public Task<ConnectionInfo> GetConnectionInfoAsync() => Task.FromResult(connectionInfo);
    public Task WaitForClientConfigurationAsync() => Task.CompletedTask;
    public Task RefreshConfigurationAsync() => Task.CompletedTask;
    public Task<BasicConfigurationInfo> GetBasicConfigurationInfoAsync() => throw new NotSupportedException();
}

public sealed class MessagingServiceDouble : IMessagingService
{
    public Task<StatusInfo> StatusInfo() => Task.FromResult(new StatusInfo { PrintServerInfo = new ConnectionStateInfo { ConnectionState = ConnectionStateInfo.State.Connected } });
    public Task ForceReconnect() => Task.CompletedTask;
}

public sealed class JobServiceDouble : IJobService
{
    public List<DesktopClient.Shared.Models.Jobs.SpoolJob> MyJobs { get; } = [];

    public IEnumerable<DesktopClient.Shared.Models.Jobs.SpoolJob> GetMyJobs() => MyJobs;
}

public sealed class PlatformServiceDouble : IPlatformService
{
    public HostedServiceState GetState() => HostedServiceState.Running;
}

/// <summary>
/// Exports every printer as a driver file (the same content for the same model) and a
/// configuration file.
/// </summary>
public sealed class PrinterDriverCoreDouble : IPrinterDriverCoreService
{
    public List<PrinterInfo> Printers { get; } = [];

    public IEnumerable<PrinterInfo> GetPrinters() => Printers;

    public Task<ConfiguredPrinterResult> ConfigureSystemPrinters(IEnumerable<PrinterInfo> printersInfos) => throw new NotSupportedException();

    public ConfiguredPrinterResult GetStateOfPrintersUpdating() => throw new NotSupportedException();

    public Task<ExportedPrinter> ExportPrinterAsync(PrinterInfo printerInfo)
    {
        var driver = Path.GetTempFileName();
        var configuration = Path.GetTempFileName();
        File.WriteAllText(driver, "driver " + printerInfo.PrinterDriverInfo.Model);
        File.WriteAllText(configuration, "configuration " + printerInfo.Name);
        return Task.FromResult(new ExportedPrinter(driver, HashOf(driver), configuration, HashOf(configuration)));
    }

    private static HashValue HashOf(string file) => HashValue.Parse("sha256:" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(File.ReadAllBytes(file))).ToLowerInvariant());
}

public sealed class HostnameProviderDouble : IHostnameProvider
{
    public string Hostname() => "WS-TEST";
}

public sealed class InlineUiThread : IUiThreadProvider
{
    public Task InvokeAsync(Func<Task> callback) => callback();
    public Task InvokeAsync(Action callback)
    {
        callback();
        return Task.CompletedTask;
    }
}

public sealed class DialogsDouble(List<string> dialogs) : IDialogBoxProvider
{
    public Task ShowMessageDialogAsync(IWindow parentWindow, string title, string body, DialogBoxType type) => ShowMessageDialogAsync(title, body, type);
    public Task ShowMessageDialogAsync(string title, string body, DialogBoxType type)
    {
        dialogs.Add($"{title}: {body}");
        return Task.CompletedTask;
    }
    public Task<bool> ShowYesNoQuestionDialogAsync(IWindow parentWindow, string title, string body) => Task.FromResult(false);
    public Task<bool> ShowYesNoQuestionDialogAsync(string title, string body) => Task.FromResult(false);
}

public sealed class TrayIconDouble : ITrayIconService
{
    public void Initialize() { }
}

public sealed class ThemeDouble : ThemeProvider
{
    public override Theme GetTheme() => Theme.Light;
}

public sealed class LogoDouble(
    Microsoft.Extensions.Logging.ILogger<LogoProvider> logger, IOptions<LogoProviderOptions> options, LogoScopedStorage storage,
    ServerConfigService serverConfigService, RestClientApiV3PrintServer restApiClient)
    : LogoProvider(logger, options, storage, serverConfigService, restApiClient)
{
    public override string GetBrandLogo() => "brand.png";
}

public sealed class NotificationsDouble(List<Notification> shown, UserSessionManager userSessionManager, IServerMessagesProxy<IPrintServerMessagingClient> proxy, IHostnameProvider hostnameProvider)
    : NotificationProvider(userSessionManager, proxy, hostnameProvider)
{
    protected override void ShowNotification(Notification notification, EventHandler<bool?> handler)
    {
        lock (shown)
        {
            shown.Add(notification);
        }
        handler(this, false);
    }

    protected override void OnWindowClosed(object sender, bool? result) => OnWindowsClosedInternally(sender, result);
}

/// <summary>
/// Windows the tests act in: a job window hands its view model to the test; a script question is
/// answered with the text the test set.
/// </summary>
public sealed class TestWindows : IWindowsFactory
{
    public AsyncProducerConsumerQueue<JobInteractionViewModel> JobWindows { get; } = new();
    public string ScriptAnswer { get; set; } = "";
    public List<Question> Questions { get; } = [];

    public Task<IWindow> CreateJobInteractionWindow(JobInteractionViewModel jobInteractionViewModel)
    {
        var window = new TestWindow(() => JobWindows.Enqueue(jobInteractionViewModel));
        jobInteractionViewModel.InteractionFinished += (_, _) => window.Close();
        return Task.FromResult<IWindow>(window);
    }

    public Task<IUserScriptInteractionWindow> CreateUserScriptInteractionWindow(Job job, Question question)
    {
        Questions.Add(question);
        foreach (var field in question.Fields)
        {
            field.Value = ScriptAnswer;
        }
        IUserScriptInteractionWindow window = null!;
        window = new TestWindow(() => ((TestWindow)window).Close());
        return Task.FromResult(window);
    }

    public Task<IWindow> CreateOAuth2Window(LoginContextBase ctx) => throw new NotSupportedException();
    public Task<IWindow> CreateLoginWindow(LoginContextBase ctx) => throw new NotSupportedException();
    public Task<IWindow> CreateFallbackWindow(FallbackViewModel fallbackViewModel) => throw new NotSupportedException();
    public Task<IWindow> CreateCaptureDriversWindow() => throw new NotSupportedException();
    public Task<IWindow> CreateAboutWindow(AboutViewModel aboutViewModel) => throw new NotSupportedException();

    private sealed class TestWindow(Action onShow) : IUserScriptInteractionWindow
    {
        public event EventHandler? WindowClosed;
        public QuestionResult QuestionResult => QuestionResult.Ok;
        public void Show() => onShow();
        public void Close() => WindowClosed?.Invoke(this, EventArgs.Empty);
    }
}
