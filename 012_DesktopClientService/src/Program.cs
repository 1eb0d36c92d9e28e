/*
 * Entry point of the service process. It works out whether it runs interactively, fixes the
 * working directory, layers configuration from several files, creates the Serilog logger and
 * claims a single running instance before it builds and runs the generic host. Started with the
 * single argument uinstallcleanup, it runs the uninstall cleanup instead of the host. Any
 * exception is logged, and the logger is disposed on the way out.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using DesktopClient.Service.Startups;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Providers;
using DesktopClient.Shared.Exceptions;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Helpers;
using DesktopClient.Shared.Utils;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using Sellerex.Extensions;

namespace DesktopClient.Service;

internal static class Program
{
    public static async Task Main(string[] args)
    {
        // Interactive means a desktop session on Windows or a console with unredirected input on
        // macOS; on any other OS it is always false.
        var isInteractive = (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && Environment.UserInteractive) ||
                            (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && !Console.IsInputRedirected);

        ILogger? logger = null;
        // Flushes buffered log events on process exit, in addition to the logger disposal at the
        // end of Main.
        AppDomain.CurrentDomain.ProcessExit += (s, e) =>
        {
            SerilogConfiguration.CloseAndFlushLog();
        };

        try
        {
            if (!isInteractive && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                // A Windows service starts in the system directory, so the working directory is
                // moved to the executable's folder to let the relative config file paths resolve.
                Environment.CurrentDirectory = Path.GetDirectoryName(AppContext.BaseDirectory) ??
                                               Environment.CurrentDirectory;
            }

            var basePath = Directory.GetCurrentDirectory();
            var dataPath = Utils.GetAppDataPath(basePath);

            Directory.CreateDirectory(dataPath);
            // Later sources override keys from earlier ones: the data-folder settings source, then
            // appsettings.json, oem.ini and finally storage.dat from the data folder.
            var config = new ConfigurationBuilder()
                .SetBasePath(basePath)
                .AddSettingsConfiguration(dataPath)
                .AddJsonFile("appsettings.json")
                .AddIniFile("oem.ini")
                .AddSecureJsonFile(source =>
                {
                    source.Path = "storage.dat";
                    source.FileProvider = new PhysicalFileProvider(Path.Combine(dataPath));
                    source.ReloadOnChange = true;
                    source.Optional = true;
                    // storage.dat may be missing, and it is reloaded 500 ms after a change is
                    // seen.
                    source.ReloadDelay = 500;
                })
                .Build();

            logger = SerilogConfiguration.CreateLogger(
                basePath,
                config,
                dataPath,
                "service.log",
                "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff} {Level} {ThreadId}] {Message:lj}{NewLine}{Exception}",
                LogEventLevel.Verbose,
                null,
                null);


            // Held by the using declaration until Main returns, so the instance stays claimed for
            // the whole run.
            using var instance = new SingleInstanceApp("5f7d12c5-c2db-456e-9ab3-09b8110be828");

            var serviceStartup = new Startup().Init(logger, config);
            var hostBuilder = serviceStartup.HostBuilder();
            var host = BuildHost(isInteractive, hostBuilder);

            // Configuration was built before the host, so providers that need services are handed
            // the host's service provider only now.
            config.Providers.OfType<IConfigurableConfigurationProvider>()
                .ForEach(configProvider => configProvider.Configure(host.Services));

            if (args.Length == 1 && args[0].Equals("uinstallcleanup", StringComparison.OrdinalIgnoreCase))
            {
                var cleaner = host.Services.GetRequiredService<UinstallerCleaner>();
                await cleaner.CleanupAsync();
                return;
            }

            await host.RunAsync();
        }
        catch (AppInstanceIsAlreadyRunningException)
        {
            logger?.Warning("There is already running another instance of Desktop Client Service");
        }
        catch (Exception e)
        {
            logger?.Fatal(e, "Crash");
        }
        finally
        {
            if (logger is IDisposable disposable)
            {
                disposable.Dispose();
            }
        }
    }

    private static IHost BuildHost(bool isInteractive, IHostBuilder hostBuilder)
    {
        // Only a non-interactive run on Windows is hosted as a Windows service; every other case
        // builds a plain host.
        if (!isInteractive && RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return hostBuilder
                .UseWindowsService()
                .Build();
        }

        return hostBuilder
            .Build();
    }
}
