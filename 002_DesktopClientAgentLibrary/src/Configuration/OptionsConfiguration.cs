/*
 * Registers the agent's option types with dependency injection. Most are bound directly from named
 * configuration sections; the rest are filled by delegates that combine other registered options,
 * the host environment, the operating system or folder paths passed in by the caller. None of
 * these delegates run here: each runs when its options instance is first built, and for a single
 * type the actions run in the order they were added, so a Bind followed by Configure lets
 * Configure overwrite bound values. The file also defines a small options type compared by value.
 */
using System ;
using System.Collections.Generic ;
using System.IO ;
using System.Runtime.InteropServices ;

using DesktopClient.Agent.Library.Providers.Authentication ;
using DesktopClient.Agent.Library.SessionManagment ;
using DesktopClient.Agent.Library.SessionManagment.Public ;
using DesktopClient.Ipc.Client.NamedPipes ;
using DesktopClient.Shared.Configuration ;
using DesktopClient.Shared.Configuration.Options ;
using DesktopClient.Shared.Models ;

using Microsoft.Extensions.Configuration ;
using Microsoft.Extensions.DependencyInjection ;
using Microsoft.Extensions.Hosting ;
using Microsoft.Extensions.Options ;

using Sellerex.Async ;

namespace DesktopClient.Agent.Library.Configuration
{
    public static class OptionsConfiguration
    {
        /// <summary>
        /// The three path arguments are captured by the StorageOptions delegate and read only when
        /// StorageOptions are first built.
        /// </summary>
        public static void ConfigureMdcOptions(this IServiceCollection services, IConfigurationRoot configurationRoot, string userDataFolder, string appDataFolder, string configurationFilePath)
        {
            // Configure different option sections.

            services.AddOptions< GeneralOptions>()
                    .Bind(configurationRoot.GetSection("General")) ;
            // GeneralOptions and AppOptions are both populated from the same "General" section.
            services.Configure<AppOptions>(configurationRoot.GetSection("General")) ;

            services.AddOptions<AppOptions>()
                    .Bind(configurationRoot.GetSection("General")) ;

            services.Configure<ConnectionOptions>(configurationRoot.GetSection("ConnectionInfo")) ;
            services.Configure<LpmOptions>(configurationRoot.GetSection("Lpm")) ;
            services.Configure<Providers.Authentication.AuthenticationOptions>(configurationRoot.GetSection("Authentication")) ;

            // Bind fills properties whose names match keys in "Jobs", then the Configure delegate
            // runs after it and sets four properties from keys whose names differ from the
            // property names.
            services.AddOptions<JobProcessingOptions>()
                    .Bind(configurationRoot.GetSection("Jobs"))
                    .Configure(options => ConfigureJobProcessingOptions(options, configurationRoot)) ;

            // UserSessionOptions have no section of their own; they are derived from the values of
            // other options when first built.
            services.AddOptions<UserSessionOptions>()
                    .Configure<IOptionsSnapshot<GeneralOptions>,
                        IOptionsSnapshot<AuthenticationOptions>,
                        IOptionsSnapshot<LpmOptions>,
                        IOptionsSnapshot<FallbackPrintingOptions>>((userSessionOptions,
                                                                    generalOptions,
                                                                    authOptions,
                                                                    lpmOptions,
                                                                    fbOptions) =>
                                                                   {
                                                                       ConfigureUserSessionOptions(userSessionOptions, generalOptions, lpmOptions, fbOptions) ;
                                                                   }
                                                                  ) ;

            services.Configure<FallbackPrintingOptions>(configurationRoot.GetSection("FallbackPrinting")) ;

            // LoginWindowOptions bundles values from four other option types so the login window
            // receives them as one object.
            services.AddOptions<LoginWindowOptions>()
                    .Configure<IOptionsMonitor<AuthenticationOptions>, IOptions<PublicClientOptions>,
                        IOptions<AppOptions>,
                        IOptions<StorageOptions>>(ConfigureLoginWindowOptions) ;


            services.AddOptions<StorageOptions>()
                    .Configure<IOptions<AppOptions>>((storageOptions, appOptions) =>
                                                     {
                                                         ConfigureStorageOptions(storageOptions,
                                                                                 appOptions.Value,
                                                                                 userDataFolder,
                                                                                 appDataFolder,
                                                                                 configurationFilePath) ;
                                                     }
                                                    ) ;

            services.AddOptions<NamedPipeClientOptions>()
                    .Configure(ConfigureNamedPipeOptions) ;

            services.Configure<SecurityOptions>(configurationRoot.GetSection("Security")) ;

            // In development both bounds are 1 ms, so the random delay is effectively removed;
            // otherwise the delay falls between 5 and 20 minutes.
            services.AddOptions<RandomDelayedOptions>()
                    .Configure<IHostEnvironment>((options, hostEnvironment) =>
                                                 {
                                                     options.MinRandom = hostEnvironment.IsDevelopment()
                                                         ? TimeSpan.FromMilliseconds(1)
                                                         : TimeSpan.FromMinutes(5) ;
                                                     options.MaxRandom = hostEnvironment.IsDevelopment()
                                                         ? TimeSpan.FromMilliseconds(1)
                                                         : TimeSpan.FromMinutes(20) ;
                                                 }) ;

            services.Configure<PrinterProvisioningOptions>(configurationRoot.GetSection("PrinterProvisioning")) ;

            // Unlike the login window options, this stores the IOptions wrappers themselves, so
            // consumers read .Value later rather than receiving copied values.
            services.AddOptions<LogoProviderOptions>().Configure<IOptions<AppOptions>, IOptions<StorageOptions >>(ConfigureLoginProviderOptions) ;
        }

        private static void ConfigureLoginWindowOptions(LoginWindowOptions    loginWindowOptions,
                                                        IOptionsMonitor<AuthenticationOptions> authOptions,
                                                        IOptions<PublicClientOptions>          publicClientOptions,
                                                        IOptions<AppOptions>                   appOptions,
                                                        IOptions<StorageOptions>               storageOptions)
        {
            {
                // Reads CurrentValue once, so this instance holds the authentication values
                // current when LoginWindowOptions was built.
                loginWindowOptions.AuthenticationOptions = authOptions.CurrentValue ;
                loginWindowOptions.AppOptions            = appOptions.Value ;
                loginWindowOptions.PublicClientOptions   = publicClientOptions.Value ;
                loginWindowOptions.StorageOptions        = storageOptions.Value ;
            }
        }

        private static void ConfigureUserSessionOptions(UserSessionOptions userSessionOptions,
                                                        IOptionsSnapshot<GeneralOptions> generalOptions,
                                                        IOptionsSnapshot<LpmOptions> lpmOptions,
                                                        IOptionsSnapshot<FallbackPrintingOptions> fbOptions)
        {
            userSessionOptions.DeletePausedJobsOnLogout = generalOptions.Value.DeletePendingJobs ;

            // Auto-logout after paused jobs is on only when the client mode is Logout; any other
            // mode leaves it false.
            bool autoLogout = generalOptions.Value.ClientMode == ClientMode.Logout ;

            userSessionOptions.AutoLogoutAfterProcessingPausedJobs = autoLogout ;
            // Caching is needed if either path releases immediately: with LPM accounting Immediate
            // and fallback on any other condition, the result is still true.
            userSessionOptions.CacheAccountsAndProjects = lpmOptions.Value.AccountingMode == ReleaseConditions.Immediate || fbOptions.Value.ReleaseConditions == ReleaseConditions.Immediate ;
        }

        private static void ConfigureNamedPipeOptions(NamedPipeClientOptions options)
        {
            // Only macOS gets the Unix pipe name; Windows, Linux and any other platform fall
            // through to the Windows name.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                options.PipeName = NamedPipeConstants.UnixPipeName;
            }
            else
            {
                options.PipeName = NamedPipeConstants.WindowsPipeName;
            }
        }

        private static void ConfigureJobProcessingOptions(JobProcessingOptions options, IConfigurationRoot configurationRoot)
        {
            // Unlike GetSection, this throws InvalidOperationException when "Jobs" is absent, so a
            // missing section fails at options build time.
            var section = configurationRoot.GetRequiredSection("Jobs");

            // A missing key yields null, which Convert turns into false for booleans and 0 for
            // integers; text that does not parse, such as "yes" or "10MB", throws FormatException.
            options.ClientSpooling                = Convert.ToBoolean(section["ClientSpooling"]);
            options.SecurePrintJobForwarding      = Convert.ToBoolean(section["SecurePrinting"]);
            options.DeleteJobsAfter               = Convert.ToInt32(section["DeleteJobsAfterDays"]);
            options.MaxJobStorageFolderSize       = Convert.ToInt32(section["MaxSizeOfJobsInMB"]);
        }

        public static void ConfigureStorageOptions(StorageOptions options, AppOptions appOptions,
                                            string userDataFolder, string appDataFolder, string configurationFilePath)
        {
            // AppContext.BaseDirectory usually ends with a separator, so GetDirectoryName strips
            // just that: "C:\App\" becomes "C:\App".
            options.ExecutionApplicationFolder = Path.GetDirectoryName(AppContext.BaseDirectory)!;
            options.UserApplicationFolder = userDataFolder;
            options.DataApplicationFolder = appDataFolder;
            options.ConfigurationFilePath = configurationFilePath;
        }

        public static void ConfigureLoginProviderOptions(LogoProviderOptions logoProviderOptions, IOptions<AppOptions> appOptions,
                                                         IOptions<StorageOptions> storageOptions)
        {
            logoProviderOptions.AppOptions = appOptions ;
            logoProviderOptions.StorageOptions = storageOptions ;
        }
    }

    /// <summary>
    /// Options type whose equality is by value: two instances are equal when Enabled matches, and
    /// the hash code follows the same single property.
    /// </summary>
    public sealed class PrinterProvisioningOptions : IEquatable<PrinterProvisioningOptions>
    {
        #region Public

        public bool Enabled { get; set; }

        #endregion

        public bool Equals(PrinterProvisioningOptions? other)
        {
            return other is not null && Enabled == other.Enabled;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as PrinterProvisioningOptions);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Enabled);
        }

        public static bool operator ==(PrinterProvisioningOptions? left, PrinterProvisioningOptions? right)
        {
            // The default comparer handles nulls before calling Equals: two nulls are equal, and a
            // null against an instance is not.
            return EqualityComparer<PrinterProvisioningOptions>.Default.Equals(left, right);
        }

        public static bool operator !=(PrinterProvisioningOptions? left, PrinterProvisioningOptions? right)
        {
            return !(left == right);
        }
    }


}
