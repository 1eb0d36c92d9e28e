/*
 * Registers the service's options types with the dependency-injection container, binding most of
 * them straight from named sections of the configuration root and filling the rest in code.
 * Several options are derived from others: storage paths come from the platform and the brand in
 * AppOptions, job-processor start paths come from StorageOptions, and printer-driver options come
 * from storage, LPR and job-processor start options. The container resolves these dependencies
 * lazily when each options value is first read, so the order of registration does not decide which
 * values exist. Within one options type, a Configure step registered after Bind runs later and
 * overwrites the bound values.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Sellerex.Async;
using DesktopClient.Shared.Configuration;
using PrinterDriverCore;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Jobs.Lpr;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Messaging.Client;
using DesktopClient.Service.Security;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Utils;
using DesktopClient.Ipc.Server.NamedPipes;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using LpmOptions = DesktopClient.Service.Jobs.LocalJobs.LpmOptions;

namespace DesktopClient.Service.Startups;

internal static class OptionsConfiguration
{
    /// <summary>
    /// Takes the configuration root itself, not just sections, because the LPM step reads a raw key
    /// from its section.
    /// </summary>
    public static void ConfigureMdcOptions(this IServiceCollection services, IConfigurationRoot configurationRoot)
    {
        // AppOptions and GeneralOptions are both bound from the General section, so the same keys
        // feed both types.
        services.Configure<AppOptions>(configurationRoot.GetSection("General"));
        services.Configure<GeneralOptions>(configurationRoot.GetSection("General"));
        services.Configure<ConnectionOptions>(configurationRoot.GetSection("ConnectionInfo"));
        services.Configure<LprOptions>(configurationRoot.GetSection("Lpr"));
        services.Configure<JobProcessorDynamicOptions>(configurationRoot.GetSection("JobProcessor"));

        // Bind fills the options from the JobProcessor section first, then
        // ConfigureJobProcessorStartOptions sets the log and font paths from the resolved
        // StorageOptions, replacing any bound value for them.
        services.AddOptions<JobProcessorStartOptions>().Bind(configurationRoot.GetSection("JobProcessor")).Configure<IOptions<StorageOptions>>(ConfigureJobProcessorStartOptions);

        services.Configure<SpoolingJobsOptions>(configurationRoot.GetSection("Jobs"));
        // Bind runs first; ConfigureLpmOptions then overrides JobParser and replaces
        // MonitoredPorts with a parsed list.
        services.AddOptions<LpmOptions>()
            .Bind(configurationRoot.GetSection("LocalPrintMonitoring"))
            .Configure(lpmOptions => ConfigureLpmOptions(lpmOptions, configurationRoot));
        services.Configure<FallbackPrintingOptions>(configurationRoot.GetSection("FallbackPrinting"));

        services.Configure<WebSocketClientOptions>(configurationRoot.GetSection("Messaging"));

        // StorageOptions is not bound from any section; it is computed from the platform and the
        // brand in AppOptions.
        services.AddOptions<StorageOptions>().Configure<IOptions<AppOptions>>(ConfigureStorageOptions);

        services.AddOptions<PrinterDriverCoreOptions>()
            .Configure<IOptions<StorageOptions>, IOptions<LprOptions>, IOptions<JobProcessorStartOptions>>(ConfigurePrinterDriverCoreOptions);

        services.AddOptions<NamedPipeServerOptions>().Configure(ConfigureNamedPipeOptions);

        services.Configure<SecurityOptions>(configurationRoot.GetSection("Security"));
        // No configuration section here; the delay window depends only on the host environment.
        services.AddOptions<RandomDelayedOptions>().Configure<IHostEnvironment>(ConfigureRandomDelayedOptions);
        services.Configure<FilePermissionOptions>(configurationRoot.GetSection("FilePermissions"));
    }


    private static void ConfigureJobProcessorStartOptions(JobProcessorStartOptions options, IOptions<StorageOptions> storageOptions)
    {
        options.LogFilePath = Path.Combine(storageOptions.Value.DataApplicationLogFolder, "jobProcessor.log");
        // Resolved against the process working directory, not AppContext.BaseDirectory, so the
        // font folder follows whatever current directory the service was started with.
        options.WatermarkFontFolderPath = Path.Combine(Environment.CurrentDirectory, "Fonts");
    }

    private static void ConfigureRandomDelayedOptions(RandomDelayedOptions options, IHostEnvironment hostEnvironment)
    {
        // Development hosts get a 1 ms window, so delays are effectively skipped; elsewhere the
        // delay lies between 2 and 8 minutes.
        options.MinRandom = hostEnvironment.IsDevelopment() ? TimeSpan.FromMilliseconds(1) : TimeSpan.FromMinutes(2);
        options.MaxRandom = hostEnvironment.IsDevelopment() ? TimeSpan.FromMilliseconds(1) : TimeSpan.FromMinutes(8);
    }

    private static void ConfigurePrinterDriverCoreOptions(
        PrinterDriverCoreOptions printerDriverOptions,
        IOptions<StorageOptions> storageOptions,
        IOptions<LprOptions> lprOptions,
        IOptions<JobProcessorStartOptions> jobProcessorStartOptions)
    {
        printerDriverOptions.DriverStorageFolder = Path.Combine(storageOptions.Value.DataApplicationFolder, "DriverStore");
        // The default queue port mirrors the LPR port, and the IPP URL is whatever the
        // JobProcessor section supplied, because ConfigureJobProcessorStartOptions does not set
        // it.
        printerDriverOptions.DefaultQueuePort = lprOptions.Value.Port;
        printerDriverOptions.IppServerUrl = jobProcessorStartOptions.Value.IppServerUrl;
    }

    private static void ConfigureLpmOptions(LpmOptions lpmOptions, IConfigurationRoot configurationRoot)
    {
        var lpmConfigSection = configurationRoot.GetSection("LocalPrintMonitoring");
        // The parser is forced on regardless of the bound configuration.
        lpmOptions.JobParser = true;
        // Example: ",LPT1, COM2 ," is trimmed of outer commas to "LPT1, COM2 ", split into "LPT1"
        // and " COM2 ", then each part is trimmed, giving ["LPT1", "COM2"]. A missing key gives an
        // empty array.
        lpmOptions.MonitoredPorts = lpmConfigSection.GetValue<string>("MonitoredPorts")?.Trim(',').Split(',').Select(x => x.Trim()).ToArray() ?? Array.Empty<string>();
    }

    private static void ConfigureNamedPipeOptions(NamedPipeServerOptions options)
    {
        // Only macOS gets the Unix pipe name; Windows and any other platform use the Windows name.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            options.PipeName = NamedPipeConstants.UnixPipeName;
        }
        else
        {
            options.PipeName = NamedPipeConstants.WindowsPipeName;
        }
    }

    public static void ConfigureStorageOptions(StorageOptions options, IOptions<AppOptions> appOptions)
    {
        // AppContext.BaseDirectory normally ends with a separator, so GetDirectoryName returns the
        // base directory itself without that trailing separator.
        options.ExecutionApplicationFolder = Path.GetDirectoryName(AppContext.BaseDirectory);
        var brand = appOptions.Value.Brand;

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            options.DataApplicationFolder = DesktopClient.Shared.Utils.Utils.GetBrandedDirectory(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), brand);
            // On Windows, the configuration file sits inside the branded data folder.
            options.ConfigurationFilePath = Path.Combine(options.DataApplicationFolder, "config.ini");
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            options.DataApplicationFolder = DesktopClient.Shared.Utils.Utils.GetBrandedDirectory(DesktopClient.Interop.Mac.SystemApi.Utils.GetAppCommonDataFolder(), brand);
            // On macOS the configuration path is a fixed preferences plist, independent of the
            // branded data folder.
            options.ConfigurationFilePath = $"/Library/Preferences/cz.fennono.mdc.plist";
        }
        else
        {
            // Any other OS fails here. Because this runs when StorageOptions is first read, the
            // options derived from it fail as well.
            throw new NotImplementedException();
        }
    }
}
