/*
 * Builds the application's dependency container at startup. Start first fills a ServiceCollection
 * through ConfigureServices with configuration, Serilog logging, HTTP clients and options, all
 * rooted at the Contents/Resources folder under the current directory. It then registers modules,
 * platform providers, windows and view models with an Autofac ContainerBuilder, merges the
 * collection in with Populate and builds the container. The built container is kept in a static
 * field, and callers receive the IServiceProvider resolved from it.
 */
using System.IO;
using System.Linq;
using System;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Shared.Utils;
using DesktopClient.Agent.Library;
using DesktopClient.Shared;
using DesktopClient.Shared.Providers;
using DesktopClient.Agent.Mac.Windows.StateView;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.Windows;
using DesktopClient.Agent.Mac.Services;
using AppKit;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.Providers;
using DesktopClient.Agent.Mac.Providers.Notification;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Configuration;

namespace DesktopClient.Agent.Mac.Startup
{
    public static class BootStrapper
    {
        /// <summary>
        /// Holds the root container for the life of the process; calling Start again overwrites it.
        /// </summary>
        private static ILifetimeScope? _rootScope;

        public static IServiceProvider Start()
        {
            ServiceCollection services = new();
            ConfigureServices(services, Path.Combine(Directory.GetCurrentDirectory(), "Contents", "Resources"));

            ContainerBuilder cb = new();
            cb.RegisterModule<LibraryModule>();
            cb.RegisterModule<SharedModule>();
            cb.RegisterType<Providers.TranslationProvider>().As<ITranslationProvider>().SingleInstance();

            cb.RegisterType<UserInfoViewController>().PropertiesAutowired(PropertyWiringOptions.AllowCircularDependencies).SingleInstance();
            cb.RegisterType<MenuBarIcon>().AsSelf().AsImplementedInterfaces().SingleInstance();
            cb.RegisterType<WindowFactory>().AsSelf().AsImplementedInterfaces().SingleInstance();
            // AutoActivate creates the monitor as soon as the container is built, so its window
            // observers are registered before any window opens, not on first resolve.
            cb.RegisterType<OpenedWindowsMonitor>().AsSelf().SingleInstance().AutoActivate();
            cb.RegisterType<DesktopClient.Agent.Mac.Providers.Notification.NotificationProvider>().As<DesktopClient.Agent.Library.Providers.Notification.NotificationProvider>().SingleInstance();

            System.Reflection.Assembly[] assembly = [System.Reflection.Assembly.GetExecutingAssembly()];

            // Scans only this assembly; the controllers and view models found here are registered
            // without SingleInstance, so each resolve creates a new instance.
            cb.RegisterAssemblyTypes(assembly).Where(t => typeof(NSWindowController).IsAssignableFrom(t)).AsSelf();
            cb.RegisterAssemblyTypes(assembly).Where(t => typeof(ILocalizationViewModel).IsAssignableFrom(t)).AsSelf();
            cb.RegisterAssemblyTypes(assembly).Where(t => t.IsAssignableToGenericType(typeof(ViewModel<>))).AsSelf();
            // Registrations without SingleInstance, like this one, give every consumer its own
            // instance.
            cb.RegisterType<DialogBoxProvider>().As<IDialogBoxProvider>();
            cb.RegisterType<DesktopClient.Agent.Mac.Providers.LogoProvider>().As<DesktopClient.Agent.Library.Providers.LogoProvider>().SingleInstance();
            cb.RegisterType<DesktopClient.Agent.Mac.Providers.ThemeProvider>().As<DesktopClient.Agent.Library.Providers.ThemeProvider>();
            cb.RegisterType<UiThreadProvider>().AsImplementedInterfaces().SingleInstance();
            cb.RegisterType<SaveDialogProvider>().AsImplementedInterfaces();

            // Populate adds the collection's registrations after the ones above; Autofac makes the
            // last registration of a service its default.
            cb.Populate(services);
            _rootScope = cb.Build();

            return _rootScope.Resolve<IServiceProvider>();
        }

        public static void ConfigureServices(IServiceCollection services, string workDir)
        {
            string userDataPath = Shared.Utils.Utils.GetUserDataPath(workDir);
            string appDataPath = Shared.Utils.Utils.GetAppDataPath(workDir);

            // Sources added later override earlier ones for the same key, so oem.ini values win
            // over appsettings.json, which in turn wins over the settings source.
            IConfigurationRoot config = new ConfigurationBuilder()
                .SetBasePath(workDir)
                .AddSettingsConfiguration(appDataPath)
                .AddJsonFile("appsettings.json")
                .AddIniFile("oem.ini")
                .Build();

            Serilog.ILogger logger = SerilogConfiguration.CreateLogger(
                workDir,
                config,
                userDataPath,
                "agent.log");

            services.AddLogging(configure =>
            {
                // Removing the default providers leaves Serilog as the only logging sink.
                configure.ClearProviders();
                configure.AddSerilog(logger);
            });

            // Add HTTP client via IHttpClientFactory
            services.AddHttpClients();

            // Configuration
            services.ConfigureMdcOptions(config, userDataPath, appDataPath, "/Library/Preferences/cz.fennono.mdc.plist");
        }
    }
}
