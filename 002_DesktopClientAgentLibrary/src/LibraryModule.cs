/*
 * Registers the agent library's services with an Autofac container builder. Most services are
 * shared singletons, user-session types get one instance per lifetime scope, and a few groups are
 * found by scanning this assembly. Load first adds the IPC client module, then registers single
 * types, then hands session-management and printer-provisioning registrations to two helpers.
 * ConnectionService gets an activation hook that adds the new instance to the server sync
 * coordinator resolved from the same context.
 */
using System.Reflection;
using Autofac;
using Autofac.Core;
using DesktopClient.Agent.Library.Jobs;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.AuthUrl;
using DesktopClient.Agent.Library.Providers.Fallback;
using DesktopClient.Agent.Library.Providers.SystemInfo;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks;
using DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Agent.Library.Services.PrinterProvisioning.Providers;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.SessionManagment.Private;
using DesktopClient.Agent.Library.SessionManagment.Public;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Agent.Library.Storage;
using DesktopClient.Ipc.Client;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Services;
using Sellerex.Storage;
using Sellerex.Storage.SecureStorage;

namespace DesktopClient.Agent.Library;

public class LibraryModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterModule<IpcClientModule>();

        // OnActivating runs once, when the single instance is first built. The handler accepts any
        // IServerSyncParticipant, so ConnectionService is added as a sync participant before any
        // consumer receives it.
        builder.RegisterType<ConnectionService>()
            .AsSelf()
            .SingleInstance()
            .OnActivating(OnServerSyncParticipantActivated);

        // Exposed both as itself and as IAsyncInitializable, with one instance behind both, so it
        // is included wherever the initializables are resolved together.
        builder.RegisterType<ServerConfigService>()
            .AsSelf()
            .As<IAsyncInitializable>()
            .SingleInstance();

        builder.RegisterType<LocalJobService>()
            .As<ILocalJobService>()
            .SingleInstance();

        builder.RegisterType<NotificationService>()
            .As<INotificationService>()
            .SingleInstance();

        // AsImplementedInterfaces exposes only the interfaces and not the class, and each resolve
        // builds a new instance.
        builder.RegisterType<AuthenticationProvider>().AsImplementedInterfaces();
        builder.RegisterType<UserOAuthScopesProvider>();
        builder.RegisterType<JobValidator>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<AccountConvertor>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<UsernameProvider>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<ConnectionInfoProvider>()
            .As<IPrintServerConnectionInfoProvider>()
            .SingleInstance();

        builder.RegisterType<SecuredStorageFileProvider>()
            .As<ISecuredStorageFileProvider>()
            .SingleInstance();

        builder.RegisterType<LogoScopedStorage>()
            .AsSelf()
            .SingleInstance();
        // Registered with no service or lifetime, so it resolves only as JsonStorage and each
        // resolve builds a new instance.
        builder.RegisterType<JsonStorage>();

        builder.RegisterType<CoreService>()
            .AsSelf();

        builder.RegisterType<AuthUrlProvider>()
            .AsSelf();

        builder.RegisterType<ViewModels.StateViewModel>()
            .AsSelf();

        builder.RegisterType<ViewModels.FallbackViewModel>()
            .AsSelf();

        builder.RegisterType<ViewModels.LoginViewModel>()
            .AsSelf();

        builder.RegisterType<ViewModels.AccountFormatter>()
            .SingleInstance();

        builder.RegisterType<LogsExporter>()
            .SingleInstance();

        builder.RegisterType<LoginProvider>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // AsSelf together with AsImplementedInterfaces on a single instance means CoreService,
        // which asks for the class, and consumers of its interfaces all receive the same object.
        builder.RegisterType<JobInteractionProvider>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<QuestionProvider>();
        builder.RegisterType<FallbackProvider>().AsImplementedInterfaces();

        builder.RegisterType<ServerConnectionMonitor>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<SilentAuthenticationProviders>().AsImplementedInterfaces();

        RegisterSessionManagment(builder);
        RegisterPrinterProvisioning(builder);

        // Scans this assembly for types assignable to IUserErrorProvider and registers each one
        // only as its own type. Callers must therefore ask for the concrete provider, not the
        // interface.
        builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
            .Where(t => typeof(IUserErrorProvider).IsAssignableFrom(t))
            .AsSelf();

        builder.RegisterType<CertStoreProvider>().As<ICertStoreProviderReadonly>().SingleInstance();

        builder.RegisterType<PreConnectionValidationService>().AsSelf().SingleInstance();

        // Each check is another IConnectionPreCheck registration. Resolving the interface as a
        // collection yields all six in registration order, while resolving a single one returns
        // the last registered, PlatformServiceStartedCheck.
        builder.RegisterType<IpcClientCheck>().As<IConnectionPreCheck>();
        builder.RegisterType<CertificatesCheck>().As<IConnectionPreCheck>();
        builder.RegisterType<CertificatesDeniedByUserStorage>();
        builder.RegisterType<MessagingClientCheck>().As<IConnectionPreCheck>();
        builder.RegisterType<ConnectionInfoCheck>().As<IConnectionPreCheck>();
        builder.RegisterType<VersionCompatibilityCheck>().As<IConnectionPreCheck>();
        builder.RegisterType<PlatformServiceStartedCheck>().As<IConnectionPreCheck>();

        builder.RegisterType<JobAuthenticationService>().AsImplementedInterfaces();

        // Same pattern as JobInteractionProvider: one shared monitor, reachable by its class, as
        // CoreService uses it, and by its interfaces.
        builder.RegisterType<RunningOperationsMonitor>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<ViewModels.JobInteractionViewModelFactory>()
            .AsSelf()
            .SingleInstance();

        // Each matching type is registered both as itself and as Operation, so one can be resolved
        // directly by its type or all of them as a collection of Operation.
        builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
            .Where(t => typeof(Operation).IsAssignableFrom(t))
            .AsSelf()
            .As<Operation>();

        builder.RegisterType<OperationsFactory>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<ViewModels.ContextMenuViewModel>()
            .AsSelf()
            .SingleInstance();

        // Starts InitializeAsync when the single instance is first created. The returned task is
        // not awaited here.
        builder.RegisterType<ServiceClientStateProvider>()
            .SingleInstance()
            .OnActivated(x => x.Instance.InitializeAsync());

        builder.RegisterType<TranslationProvider>()
            .SingleInstance();

        builder.RegisterType<ViewModels.OAuth2ViewModel>()
            .AsSelf();

        builder.RegisterType<ViewModels.CaptureDriversViewModel>()
            .AsSelf();

        builder.RegisterType<ViewModels.AboutViewModel>()
            .AsSelf();

        builder.RegisterType<AboutProvider>()
            .AsSelf();

        builder.RegisterType<HelpUriProvider>()
            .AsSelf();

        builder.RegisterType<OidcClientFactory>()
            .AsSelf();

        builder.RegisterType<SignInWithSystemBrowserProvider>();

        builder.RegisterType<DiagnosticDataCollector>();

        // Every IDiagnosticDataProvider found in the assembly is registered only under that
        // interface, so consumers get them together as a collection.
        builder.RegisterAssemblyTypes(Assembly.GetExecutingAssembly())
            .Where(t => typeof(IDiagnosticDataProvider).IsAssignableFrom(t))
            .As<IDiagnosticDataProvider>();
    }

    /// <summary>
    /// The repository, capturer and service are singletons. The providers factory and the events
    /// watcher are built fresh on each resolve.
    /// </summary>
    private static void RegisterPrinterProvisioning(ContainerBuilder builder)
    {
        builder.RegisterType<DriverStoreRepository>()
               .AsSelf()
               .SingleInstance();

        builder.RegisterType<PrinterCapturer>()
               .AsImplementedInterfaces()
               .SingleInstance();

        builder.RegisterType<PrinterProvisioningService>()
               .SingleInstance();

        builder.RegisterType<ProvisioningPrintersProviderFactory>();

        builder.RegisterType<PrinterProvisioningEventsWatcher>();
    }

    /// <summary>
    /// Most session types use InstancePerLifetimeScope: they are shared within one Autofac lifetime
    /// scope, and a new child scope gets its own sessions, repositories and profile storage. The
    /// session manager and the strategy factory are singletons that outlive any scope.
    /// </summary>
    private static void RegisterSessionManagment(ContainerBuilder builder)
    {
        builder.RegisterType<PublicUserSession>()
               .InstancePerLifetimeScope();

        builder.RegisterType<PrivateUserSession>()
               .InstancePerLifetimeScope();

        builder.RegisterType<AutoLogouter>()
               .InstancePerLifetimeScope();

        builder.RegisterType<UserJobsRepository>()
               .AsImplementedInterfaces()
               .InstancePerLifetimeScope();

        // Unlike the other repositories, this one is exposed only as IUserQueuesRepository.
        builder.RegisterType<UserQueuesRepository>()
               .As<IUserQueuesRepository>()
               .InstancePerLifetimeScope();

        builder.RegisterType<UserProjectsRepository>()
               .AsImplementedInterfaces()
               .InstancePerLifetimeScope();

        builder.RegisterType<UserAccountsRepository>()
               .AsImplementedInterfaces()
               .InstancePerLifetimeScope();

        builder.RegisterType<UserPrintersRepository>()
               .AsImplementedInterfaces()
               .InstancePerLifetimeScope();

        builder.RegisterType<UserProfileStorage>()
               .AsSelf()
               .InstancePerLifetimeScope();

        builder.RegisterType<JobListChangedNotificationWatcher>()
               .InstancePerLifetimeScope();

        // One strategy factory and one session manager for the whole container. The manager is
        // reachable both by its class and by its interfaces.
        builder.RegisterType<UserSessionManagerStrategyFactory>().SingleInstance();
        builder.RegisterType<UserSessionManager>()
               .AsSelf()
               .AsImplementedInterfaces()
               .SingleInstance();

        // Both client-mode strategies are per-scope, so each lifetime scope that resolves one gets
        // its own instance.
        builder.RegisterType<PrivateClientModeStrategy>().InstancePerLifetimeScope();
        builder.RegisterType<PublicClientModeStrategy>().InstancePerLifetimeScope();

        builder.RegisterType<PrivateProfileStorage>().AsImplementedInterfaces();
        builder.RegisterType<UserSesssionFactory>().AsSelf();
    }

    /// <summary>
    /// Activation handler shared by sync participants. It resolves ServerSyncCoordinator from the
    /// activating context and adds the instance being activated.
    /// </summary>
    private static void OnServerSyncParticipantActivated(IActivatingEventArgs<IServerSyncParticipant> activatingArgs)
    {
        activatingArgs.Context
            .Resolve<ServerSyncCoordinator>()
            .Add(activatingArgs.Instance);
    }
}
