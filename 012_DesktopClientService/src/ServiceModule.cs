/*
 * Builds the service's Autofac registrations. It pulls in the shared, IPC server, printer driver
 * core and job processor modules, then registers messaging, jobs, server connection and driver
 * configuration types, plus a few types only on Windows or macOS. Lifetimes are mixed: long-lived
 * managers are singletons, socket and messaging clients live per lifetime scope, and registrations
 * with no lifetime get a new instance per resolve. The configuration manager and fallback queue
 * repository singletons are enrolled with ServerSyncCoordinator as they are activated.
 */
using System.Runtime.InteropServices;

using Autofac;
using Autofac.Core;

using DesktopClient.Ipc.Server;
using DesktopClient.Service.Configuration;
using DesktopClient.Service.Configuration.Serializers;
using DesktopClient.Service.CompatibilityChecker;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.Jobs.FallbackPrinting;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Jobs.Lpr;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Messaging.Client;
using DesktopClient.Service.Messaging.Client.Commands;
using DesktopClient.Service.Notifications;
using DesktopClient.Service.PrinterDriverCore;
using DesktopClient.Service.Providers;
using DesktopClient.Service.Providers.ConnectionInfoProviders;
using DesktopClient.Service.Providers.ConnectionInfoProviders.PrintServerAddressSource;
using DesktopClient.Service.Security;
using DesktopClient.Service.Server;
using DesktopClient.Service.Startups;
using DesktopClient.Service.Upgrade.JobsUpgrade;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Services;

using Microsoft.Extensions.Logging;

using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Service;

internal class ServiceModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterModule<SharedModule>();
        builder.RegisterModule<IpcServerModule>();
        builder.RegisterModule<global::PrinterDriverCore.PrinterDriverCoreModule>();

        InitMessagingSection(builder);

        // Being a singleton, it is activated once, so the hook adds this single instance to
        // ServerSyncCoordinator once per container.
        builder.RegisterType<ClientConfigurationManager>().AsSelf().AsImplementedInterfaces()
               .SingleInstance().OnActivating(OnServerSyncParticipantActivating);

        InitJobsSection(builder);

        InitServerConnectionInfoSection(builder);

        InitDriverCoreModule(builder);

        // Only Windows gets the domain name provider, UPN format provider and Windows serializer
        // here, and macOS gets only its own serializer. On any other platform this module
        // registers none of them, so resolving those services there depends on other
        // registrations.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            builder.RegisterType<DomainNameProvider>().As<IDomainNameProvider>();
            builder.RegisterType<UpnFormatProvider>().AsImplementedInterfaces();
            builder.RegisterType<WindowsConfigurationSerializer>().AsImplementedInterfaces();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            builder.RegisterType<MacConfigurationSerializer>().AsImplementedInterfaces();
        }

        // Registering as both the concrete type and its interfaces lets consumers ask for either
        // one and still share the single instance.
        builder.RegisterType<PlatformService>()
               .AsSelf().AsImplementedInterfaces()
               .SingleInstance();

        builder.RegisterType<SecureStorageFileProvider>()
               .As<ISecuredStorageFileProvider>().SingleInstance();

        builder.RegisterType<Filestorage>()
               .As<IStorageFileProvider>().SingleInstance();

        builder.RegisterType<ServerConfigurationProvider>()
               .SingleInstance();

        builder.RegisterType<CacheManager>().SingleInstance();
        // NotificationProxy has no lifetime set, so Autofac builds a new one on every resolve.
        builder.RegisterType<NotificationProxy>();

        // One instance per lifetime scope; if it is resolved from the root scope, it lives as long
        // as the container.
        builder.RegisterType<ConfigurationService>().As<IConfigurationService>()
               .InstancePerLifetimeScope();

        // The class name is qualified because the namespace
        // DesktopClient.Service.CompatibilityChecker has the same name as the class.
        builder.RegisterType<CompatibilityChecker.CompatibilityChecker>()
               .As<ICompatibilityChecker>();

        // Must stay a singleton, since OnServerSyncParticipantActivating resolves it to collect
        // participants. A per-resolve coordinator would drop each participant as soon as it was
        // added.
        builder.RegisterType<ServerSyncCoordinator>()
               .SingleInstance()
               .AsSelf();

        builder.RegisterType<UinstallerCleaner>()
               .AsSelf();

        builder.RegisterType<BasicConfigurationProvider>()
               .AsSelf();
    }

    private static void InitDriverCoreModule(ContainerBuilder builder)
    {
        builder.RegisterType<DriverConfigurationDownloader>().AsImplementedInterfaces();
        builder.RegisterType<IppPrintersStorage>().AsImplementedInterfaces();
    }

    private void InitMessagingSection(ContainerBuilder builder)
    {
        builder.RegisterType<WebSocketClientsManager>().AsSelf()
               .AsImplementedInterfaces().InstancePerLifetimeScope();

        // The same MessagingClient type is built twice over different sockets, so the interface a
        // consumer asks for decides which server it talks to. Clients and sockets are both per
        // lifetime scope, so within one scope a messaging client wraps that scope's socket.
        builder.Register(context => new MessagingClient(context.Resolve<ILogger<MessagingClient>>(),
                context.Resolve<IPrintServerWebSocketClient>(),
                context.Resolve<Newtonsoft.Json.JsonSerializerSettings>()))
               .As<IPrintServerMessagingClient>().InstancePerLifetimeScope();

        builder.Register(context => new MessagingClient(context.Resolve<ILogger<MessagingClient>>(),
                context.Resolve<ICentralServerWebSocketClient>(),
                context.Resolve<Newtonsoft.Json.JsonSerializerSettings>()))
               .As<ICentralServerMessagingClient>().InstancePerLifetimeScope();

        builder.RegisterType<CommandClient>().AsSelf().AsImplementedInterfaces()
               .InstancePerLifetimeScope();

        builder.RegisterType<CertStoreProvider>()
               .AsImplementedInterfaces()
               .SingleInstance();

        // Open generic: each closed CertificateChangedWatcher<T> is built on demand and is
        // resolvable only as its own concrete type.
        builder.RegisterGeneric(typeof(CertificateChangedWatcher<>))
               .As(typeof(CertificateChangedWatcher<>));

        // Scans this assembly for types assignable to IHelloAdditionalDataProvider, so a new
        // provider class is picked up without editing this module. Consumers get them all by
        // resolving an IEnumerable of the interface.
        builder.RegisterAssemblyTypes(System.Reflection.Assembly.GetExecutingAssembly())
               .Where(t => typeof(Messaging.Client.HelloAdditionalDataProviders.IHelloAdditionalDataProvider).IsAssignableFrom(t))
               .As<Messaging.Client.HelloAdditionalDataProviders.IHelloAdditionalDataProvider>();
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Only on Windows, this is created when the container is built, even though nothing
            // asks for it.
            builder.RegisterType<FileFolderPermissionsManager>().AutoActivate();
        }
    }

    private static void InitServerConnectionInfoSection(ContainerBuilder builder)
    {
        builder.RegisterType<ServerConnectionProvider>().AsSelf().SingleInstance();
        builder.RegisterType<PrintServerConnectionInfoProvider>()
               .AsSelf().As<IPrintServerConnectionInfoProvider>().SingleInstance();
        // No lifetime is set here, so unlike the singleton print server provider, each
        // central-server socket gets a fresh instance.
        builder.RegisterType<CentralServerConnectionInfoProvider>()
               .As<ICentralServerConnectionInfoProvider>();
        // Keyed by PrintServerSourceType so a consumer can choose the source by value at runtime.
        // ExternallyOwned stops the container from disposing these sources.
        builder.RegisterType<FixedConnectionInfo>()
               .Keyed<IConnectionServerSource>(PrintServerSourceType.PrintServer)
               .ExternallyOwned();
        builder.RegisterType<CentralServerConnectionSource>()
               .Keyed<IConnectionServerSource>(PrintServerSourceType.CentralServer)
               .ExternallyOwned();
        // Print server socket, tagged WebSocketClientReference.PrintServer; the same instance also serves
        // IClientConnectionStateProvider within a lifetime scope.
        builder.Register(context =>
                       {
                           return new WebSocketClient(context.Resolve<ILogger<WebSocketClient>>(),
                               context.Resolve<IPrintServerConnectionInfoProvider>(),
                               context.Resolve<Microsoft.Extensions.Options.IOptionsMonitor<WebSocketClientOptions>>(),
                               context.Resolve<ILocalPublisher>(), context.Resolve<CertificateValidator>(),
                               context.Resolve<Newtonsoft.Json.JsonSerializerSettings>(),
                               WebSocketClientReference.PrintServer);
                       }).As<IClientConnectionStateProvider>().As<IPrintServerWebSocketClient>()
               .InstancePerLifetimeScope();

        // Central server socket, tagged WebSocketClientReference.CentralServer.
        builder.Register(context =>
                       {
                           return new WebSocketClient(context.Resolve<ILogger<WebSocketClient>>(),
                               context.Resolve<ICentralServerConnectionInfoProvider>(),
                               context.Resolve<Microsoft.Extensions.Options.IOptionsMonitor<WebSocketClientOptions>>(),
                               context.Resolve<ILocalPublisher>(), context.Resolve<CertificateValidator>(),
                               context.Resolve<Newtonsoft.Json.JsonSerializerSettings>(),
                               WebSocketClientReference.CentralServer);
                       }).As<ICentralServerWebSocketClient>().InstancePerLifetimeScope();

        builder.RegisterType<ServerConnectionMonitor>().AsImplementedInterfaces()
               .SingleInstance();
    }

    private static void InitJobsSection(ContainerBuilder builder)
    {
        builder.RegisterModule<JobProcessorModule>();
        builder.RegisterType<JobStorage>().InstancePerLifetimeScope();
        builder.RegisterType<JobManagerProvider>().AsImplementedInterfaces().AsSelf().SingleInstance();
        // This joins the ICommand set, so resolving IEnumerable<ICommand> includes it next to any
        // other command registrations.
        builder.RegisterType<ReleaseClientSpoolingJobCommand>().As<ICommand>();
        // Keyed by JobSpoolingMode, so the mode picks the manager: StopBeforeSpooling yields
        // ClientSpoolManager and SendAfterSpooling yields ServerSpoolManager. Neither has a
        // lifetime, so each keyed resolve creates a new manager.
        builder.RegisterType<ClientSpoolManager>()
               .Keyed<JobManager>(JobSpoolingMode.StopBeforeSpooling);
        builder.RegisterType<ServerSpoolManager>()
               .Keyed<JobManager>(JobSpoolingMode.SendAfterSpooling);
        builder.RegisterType<LprServer>().AsSelf().AsImplementedInterfaces();
        // The lambda runs on every resolve, so IJobService is whatever JobManager the singleton
        // provider holds at that moment, not a fixed instance.
        builder.Register(ctx => ctx.Resolve<JobManagerProvider>().JobManager)
               .As<IJobService>();

        builder.RegisterType<FallbackManager>()
               .AsSelf()
               .AsImplementedInterfaces()
               .SingleInstance();
        // Exposed only as its own type, and enrolled with ServerSyncCoordinator on its single
        // activation.
        builder.RegisterType<FallbackQueuesRepository>()
               .SingleInstance()
               .OnActivating(OnServerSyncParticipantActivating);
        builder.RegisterType<FallbackPrintersSecureStorage>()
               .InstancePerLifetimeScope();
        builder.RegisterType<FallbackStrategyFactory>()
               .SingleInstance();
        builder.RegisterType<DirectPrintFallbackStrategy>()
               .InstancePerLifetimeScope();
        builder.RegisterType<PrinterSelectionFallbackStrategy>()
               .InstancePerLifetimeScope();

        builder.RegisterType<LocalJobManager>()
               .AsSelf()
               .AsImplementedInterfaces()
               .SingleInstance();

        builder.RegisterType<LocalPrintMonitoringProxy>()
               .AsSelf()
               .AsImplementedInterfaces()
               .SingleInstance();
        builder.RegisterType<JobsUpgrader>().AsSelf();
        builder.RegisterType<UninstallCleanup>()
               .AsImplementedInterfaces();
    }

    /// <summary>
    /// Runs before an instance is handed out, and attaches only to types that implement
    /// IServerSyncParticipant. Add is called on each activation, so attaching this hook to a
    /// non-singleton registration would enroll a new participant on every resolve.
    /// </summary>
    private static void OnServerSyncParticipantActivating(IActivatingEventArgs<IServerSyncParticipant> activatingArgs)
    {
        activatingArgs.Context.Resolve<ServerSyncCoordinator>().Add(activatingArgs.Instance);
    }
}
