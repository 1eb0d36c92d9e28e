using System.Text;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.AuthUrl;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Storage;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Security.OAuth2;
using DesktopClient.Shared.Services;
using DesktopClient.Stubs.PrintServer;
using Microsoft.Extensions.DependencyInjection;
using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Tests.PrintServer;

[CollectionDefinition(Name)]
public class PrintServerCollection : ICollectionFixture<PrintServerFixture>
{
    public const string Name = "PrintServer";
}

/// <summary>
/// The print server stand-in, started once, and the shared and agent classes joined as the agent's
/// bootstrapper joins them (SharedModule, AddHttpClients), its certificate trusted through the
/// certificate store.
/// </summary>
public sealed class PrintServerFixture : IAsyncLifetime
{
    private readonly string _folder = Directory.CreateTempSubdirectory("print-server-tests").FullName;

    public PrintServerHost Server { get; private set; } = null!;
    public IContainer Container { get; private set; } = null!;
    public string Host => "127.0.0.1";
    public RestClientApiV3PrintServer Api => Container.Resolve<RestClientApiV3PrintServer>();
    public ITokenManager<RestClientApiV3PrintServer> Tokens => Container.Resolve<ITokenManager<RestClientApiV3PrintServer>>();
    public IAuthenticationProvider Authentication => Container.Resolve<IAuthenticationProvider>();

    public async Task InitializeAsync()
    {
        Server = await PrintServerHost.StartAsync(Path.Combine(AppContext.BaseDirectory, "print-server.seed.json"));

        var services = new ServiceCollection();
        services.AddLogging();
        services.AddHttpClients();
        services.Configure<AppOptions>(o => (o.AppName, o.BrandedAppName, o.SoftwareId) = ("Print Client", "Print Client", "print-client"));
        services.Configure<GeneralOptions>(o => o.ClientMode = ClientMode.Embedded);
        services.Configure<StorageOptions>(o => o.DataApplicationFolder = o.UserApplicationFolder = _folder);

        var ipcEvents = new IpcEvents();
        var builder = new ContainerBuilder();
        builder.Populate(services);
        builder.RegisterModule<SharedModule>();
        builder.RegisterType<CertStoreProvider>().As<ICertStoreProviderReadonly>().As<ICertStoreService>().SingleInstance();
        builder.RegisterType<SecuredStorageFileProvider>().As<ISecuredStorageFileProvider>().SingleInstance();
        builder.RegisterInstance(new ConnectionInfoProvider(new ConnectionInfo(Host, Server.Port))).As<IPrintServerConnectionInfoProvider>();
        builder.RegisterInstance(new ServerConfigService(null!, ipcEvents));
        builder.RegisterType<UserOAuthScopesProvider>();
        builder.RegisterType<AuthenticationProvider>().AsImplementedInterfaces();
        builder.RegisterType<AuthUrlProvider>();
        builder.RegisterType<LightTheme>().As<ThemeProvider>();
        Container = builder.Build();

        // The user trusted the server's certificate; the service sends the server config over IPC.
        Container.Resolve<ICertStoreService>().StoreCertificate(Server.Certificate);
        ipcEvents.Publish(new ServerConfigChanged(null!, await Api.GetServerConfig()));
    }

    /// <summary>
    /// Signs alice in by her card and keeps the user token, as the agent's session manager does.
    /// </summary>
    public async Task<AuthenticationResult> SignInAsync()
    {
        var result = await Authentication.WithIdCardAsync("0123456789", CancellationToken.None);
        await Tokens.StoreUserTokenAsync(result.ServerHost, result.UserToken, false);
        return result;
    }

    public async Task ControlAsync(string path, string json)
    {
        using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == Server.Certificate.Thumbprint };
        using var client = new HttpClient(handler);
        (await client.PostAsync($"{Server.BaseAddress}/control/{path}", new StringContent(json, Encoding.UTF8, "application/json"))).EnsureSuccessStatusCode();
    }

    public async Task DisposeAsync()
    {
        await Container.DisposeAsync();
        await Server.DisposeAsync();
        Directory.Delete(_folder, true);
    }

    private sealed class ConnectionInfoProvider(ConnectionInfo info) : IPrintServerConnectionInfoProvider
    {
        public ConnectionInfo ConnectionInfo => info;
        public event EventHandler<ConnectionInfo>? ConnectionInfoChanged { add { } remove { } }
        public void Dispose() { }
    }

    private sealed class IpcEvents : ILocalSubscriberProxy
    {
        private readonly List<Delegate> _handlers = [];
        public IDisposable Subscribe<T>(Action<T> handler) { _handlers.Add(handler); return null!; }
        public void Publish<T>(T message) => _handlers.OfType<Action<T>>().ToList().ForEach(h => h(message));
    }

    private sealed class LightTheme : ThemeProvider
    {
        public override Theme GetTheme() => Theme.Light;
    }
}
