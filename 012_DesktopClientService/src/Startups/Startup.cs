/*
 * Builds the generic host with Autofac as the container and Serilog as the logging provider, and
 * registers the supplied configuration root as IConfiguration. Init must run before HostBuilder,
 * which throws while the builder is unset.
 */
using Autofac;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Shared.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using System;
using ILogger = Serilog.ILogger;

namespace DesktopClient.Service.Startups;

/// <summary>
/// a hosted service command line app startup class
/// </summary>
internal class Startup
{
    private IHostBuilder _hostBuilder;

    private void ConfigureServices(
        IServiceCollection services,
        ILogger sLogger, IConfigurationRoot configurationRoot)
    {
        services.AddHostedService<HostedService>();
        // The settings built in Program (oem.ini, config.ini, storage.dat) replace the host's own.
        services.AddSingleton<IConfiguration>(configurationRoot);
        services.AddHttpClients();

        services.AddLogging(configure =>
        {
            // Clearing the default providers first means messages go only to Serilog.
            configure.ClearProviders();
            configure.AddSerilog(sLogger);
        });

        OptionsConfiguration.ConfigureMdcOptions(services, configurationRoot);
    }

    private void ConfigureBuilder(ContainerBuilder containerBuilder)
    {
        // ServiceModule supplies the Autofac registrations that the hosted service resolves.
        _ = containerBuilder.RegisterModule<ServiceModule>();
    }

    public Startup Init(ILogger sLogger, IConfigurationRoot configurationRoot)
    {
        _hostBuilder = Host.CreateDefaultBuilder()
            .ConfigureLogging(logging => { logging.AddSerilog(sLogger); })
            .UseServiceProviderFactory(new AutofacServiceProviderFactory())
            .ConfigureServices(services => { ConfigureServices(services, sLogger, configurationRoot); })
            .ConfigureContainer<ContainerBuilder>(ConfigureBuilder);
        return this;
    }

    /// <summary>
    /// Throws InvalidCastException when Init has not been called.
    /// </summary>
    internal IHostBuilder HostBuilder() => _hostBuilder ?? throw new InvalidCastException();
}
