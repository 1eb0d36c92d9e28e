/*
 * Builds the agent's dependency injection container. ConfigureServices reads the configuration
 * files from the working directory, creates two Serilog loggers, and registers logging, HTTP
 * clients and options into a ServiceCollection. Start then registers library modules and
 * Windows-specific types with an Autofac ContainerBuilder and copies the ServiceCollection in with
 * Populate. It builds the root scope and returns that scope's IServiceProvider. The root scope and
 * the general logger are kept in static fields so DisposeAsync can later stop CoreService and
 * dispose the container, which means DisposeAsync needs Start to have run first.
 */
using Autofac;
using Autofac.Core;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Agent.Library;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers.Fallback;
using DesktopClient.Agent.Library.Providers.SystemInfo;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Win.Converters;
using DesktopClient.Agent.Win.Providers;
using DesktopClient.Agent.Win.Providers.Authentication;
using DesktopClient.Agent.Win.Providers.Authentication.EntraId;
using DesktopClient.Agent.Win.Services;
using DesktopClient.Agent.Win.UiWindows;
using DesktopClient.Agent.Win.UiWindows.UserControls;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.UI.Xaml;
using Serilog;
using Serilog.Filters;
using System.Reflection;
using Application = Microsoft.UI.Xaml.Application;

namespace DesktopClient.Agent.Win.Startup;

using ContainerBuilder = Autofac.ContainerBuilder;

internal static class BootStrapper
{
    /// <summary>
    /// This one section name is used twice: once to read EntraId options early for the log level,
    /// and once to bind IOptions&lt;EntraIdOptions&gt;.
    /// </summary>
    private const string EntraIdConfigurationSection = "EntraId";

    /// <summary>
    /// Set only by Start. DisposeAsync dereferences it with !, so calling DisposeAsync before Start
    /// throws NullReferenceException.
    /// </summary>
    private static ILifetimeScope? _rootScope;
    /// <summary>
    /// Set in ConfigureServices to the general logger, so DisposeAsync can report failures after
    /// the container's own logging is gone.
    /// </summary>
    private static Serilog.ILogger? _logger;

    /// <summary>
    /// Resolving IServiceProvider from the Autofac scope gives Microsoft.Extensions-style consumers
    /// the same container, with both Autofac and ServiceCollection registrations.
    /// </summary>
    public static IServiceProvider Start()
    {
        var services = new ServiceCollection();
        // These registrations only reach the container because Populate runs later on the same
        // collection.
        ConfigureServices(services, Path.Combine(Directory.GetCurrentDirectory()));

        var builder = new ContainerBuilder();
        _ = builder.RegisterModule<LibraryModule>();
        _ = builder.RegisterModule<SharedModule>();
        // When the singleton is first activated, it is also stored in static properties of
        // LocalizedStringConverter and ListViewExtended, so those types read translations from the
        // same instance the container hands out.
        _ = builder.RegisterType<TranslationProvider>()
            .As<ITranslationProvider>()
            .SingleInstance()
            .OnActivating(
                ctx =>
                {
                    LocalizedStringConverter.TranslationProvider = ctx.Instance;
                    ListViewExtended.TranslationProvider = ctx.Instance;
                });
        _ = builder.RegisterType<TrayIconService>()
            .As<ITrayIconService>()
            .SingleInstance();
        _ = builder.RegisterType<NotificationProvider>()
            .As<DesktopClient.Agent.Library.Providers.Notification.NotificationProvider>()
            .SingleInstance();
        // Exposed both as IFallbackProvider and as itself. Because it is SingleInstance, both ways
        // of resolving it return one shared object.
        _ = builder.RegisterType<FallbackProvider>()
            .As<IFallbackProvider>()
            .AsSelf()
            .SingleInstance();
        _ = builder.RegisterType<ThemeProvider>()
            .As<DesktopClient.Agent.Library.Providers.ThemeProvider>()
            .SingleInstance();
        _ =  builder.RegisterType<OpenedWindowsMonitor>()
            .AsSelf()
            .SingleInstance();

        var assembly = Assembly.GetExecutingAssembly();
        _ = builder.RegisterType<UserStateWindow>()
            .AsSelf()
            .SingleInstance();

        _ = builder.RegisterType<WindowsFactory>()
            .AsSelf()
            .As<IWindowsFactory>()
            .SingleInstance();

        // Registers every Window subtype in this assembly except UserStateWindow and its
        // subclasses, which stay the singleton above. The others get Autofac's default
        // instance-per-dependency lifetime, so each resolve creates a new window.
        _ = builder.RegisterAssemblyTypes(new[] { assembly })
            .Where(
                t => typeof(Window).IsAssignableFrom(t)
                     && !typeof(UserStateWindow).IsAssignableFrom(t))
            .AsSelf()
            .AsImplementedInterfaces();
        _ = builder.RegisterType<DialogBoxProvider>()
            .As<DesktopClient.Agent.Library.Providers.IDialogBoxProvider>()
            .SingleInstance();
        _ = builder.RegisterType<LogoProvider>()
            .As<DesktopClient.Agent.Library.Providers.LogoProvider>()
            .AsImplementedInterfaces()
            .SingleInstance();

        // AutoActivate makes Autofac create one ContextMenuService when the container is built,
        // even if nothing depends on it. Without SingleInstance, any later resolve creates another
        // instance.
        _ = builder.RegisterType<ContextMenuService>()
            .AutoActivate()
            .AsSelf();

        _ = builder.RegisterType<UiThreadProvider>()
            .AsImplementedInterfaces()
            .SingleInstance();

        _ = builder.RegisterType<IdentityLogger>()
            .AsImplementedInterfaces();

        _ = builder.RegisterType<WindowsIntegratedAuthenticationProvider>()
            .AsImplementedInterfaces();

        _ = builder.RegisterType<AuthenticatorsProviders>()
            .SingleInstance();

        _ = builder.RegisterType<EntraIdProvider>()
            .AsImplementedInterfaces();


        _ = builder.RegisterType<PublicClientBuilder>()
            .AsSelf();

        _ = builder.RegisterType<SaveDialogProvider>()
            .AsImplementedInterfaces();

        // Diagnostic Providers
        _ = builder.RegisterAssemblyTypes([Assembly.GetExecutingAssembly()])
            .Where(t => typeof(IDiagnosticDataProvider).IsAssignableFrom(t))
            .AsSelf()
            .As<IDiagnosticDataProvider>();

        // Populate copies the ServiceCollection registrations into Autofac. For a service
        // registered both here and above, Autofac's last-registration-wins rule makes the
        // ServiceCollection entry the default.
        builder.Populate(services);

        // Building runs the AutoActivate registrations, so ContextMenuService is constructed here.
        _rootScope = builder.Build();

        return _rootScope.Resolve<IServiceProvider>();
    }

    private static void OnServerSyncParticipantActivated(IActivatingEventArgs<IServerSyncParticipant> activatingArgs)
    {
        // Hands each newly activated participant to the ServerSyncCoordinator resolved from the
        // same activation context.
        activatingArgs.Context.Resolve<ServerSyncCoordinator>().Add(activatingArgs.Instance);
    }

    public static void ConfigureServices(IServiceCollection services, string workDir)
    {
        var userDataPath = Utils.GetUserDataPath(workDir);
        var appDataPath = Utils.GetAppDataPath(workDir);

        // Later sources override earlier keys on conflict. Both oem.ini and appsettings.json are
        // marked required, so a missing file throws at Build().
        var configurationRoot = new ConfigurationBuilder()
            .SetBasePath(workDir)
            .AddSettingsConfiguration(appDataPath)
            .AddIniFile("oem.ini", false)
            .AddJsonFile("appsettings.json", false, false)
            .Build();

        // agent.log takes everything except events whose source is IdentityLogger. The msal logger
        // below takes only those events, so identity messages land in msal.log alone.
        var generalLogger = SerilogConfiguration.CreateLogger(workDir, configurationRoot, userDataPath, "agent.log",
            excludeMatcher: Matching.FromSource<IdentityLogger>());

        var entraIdOptions = configurationRoot.GetSection(EntraIdConfigurationSection).Get<EntraIdOptions>();
        // Passes Verbose only when EntraId:VerboseLogging is explicitly true. A missing section,
        // giving null options, or a false value both pass Fatal.
        var msalLogger = SerilogConfiguration.CreateLogger(workDir, configurationRoot, userDataPath, "msal.log", "{Message:lj}",
            entraIdOptions?.VerboseLogging == true ? Serilog.Events.LogEventLevel.Verbose : Serilog.Events.LogEventLevel.Fatal,
            includeMatcher: Matching.FromSource<IdentityLogger>());

        _logger = generalLogger;

        services.AddLogging(configure =>
        {
            // ClearProviders drops the default providers. dispose: false keeps the logging factory
            // from disposing the Serilog loggers, since _logger still uses the general one during
            // DisposeAsync.
            _ = configure.ClearProviders()
                .AddSerilog(generalLogger, dispose: false)
                .AddSerilog(msalLogger, dispose: false);
        });

        _ = services.AddHttpClients();

        services.ConfigureMdcOptions(configurationRoot, userDataPath, appDataPath, Path.Combine(appDataPath, "config.ini"));
        services.Configure<EntraIdOptions>(configurationRoot.GetSection(EntraIdConfigurationSection));
    }

    public static async ValueTask DisposeAsync()
    {
        try
        {
            // CoreService is stopped before the scope is disposed. Any exception is logged and
            // swallowed, so disposal below still runs.
            await _rootScope!.Resolve<CoreService>().StopAsync();
        }
        catch (Exception ex)
        {
            _logger!.Error(ex, "Errro while stopping Agent | Error={Message}", ex.Message);
        }

        await _rootScope!.DisposeAsync();
    }
}
