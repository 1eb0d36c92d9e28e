using System.Net;
using System.Net.Sockets;
using Autofac;
using DesktopClient.Service.Configuration;
using DesktopClient.Service.Jobs.Lpr;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Providers;
using DesktopClient.Service.Providers.ConnectionInfoProviders;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Configuration.Providers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Newtonsoft.Json.Linq;
using Sellerex.Storage;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// The client configuration for this host is fetched and merged into config.ini, whose reload
/// reaches the option listeners; the server kind is told by the central status route.
/// </summary>
public class ConfigurationSyncTests
{
    [Fact]
    public async Task ClientConfigurationIsWrittenAndChangedOptionsReachTheirListeners()
    {
        var folder = Directory.CreateTempSubdirectory("svc-config-").FullName;
        var (oldPort, newPort) = (ServiceFixture.FreePort(), ServiceFixture.FreePort());
        var configFile = Path.Combine(folder, "config.ini");
        await File.WriteAllTextAsync(configFile, $"[Lpr]\nPort={oldPort}\n[Jobs]\nMode=SendAfterSpooling\n");
        // The Windows service's settings source (AddSettingsConfiguration).
        var settings = new ConfigurationBuilder().AddIniFileWithChangesLogger(source =>
        {
            (source.Path, source.FileProvider, source.ReloadOnChange, source.ReloadDelay) = ("config.ini", new PhysicalFileProvider(folder), true, 100);
        }).Build();
        await using var service = await ServiceFixture.StartAsync(services =>
        {
            services.Configure<LprOptions>(settings.GetSection("Lpr"));
            services.Configure<SpoolingJobsOptions>(settings.GetSection("Jobs"));
            services.Configure<StorageOptions>(o => o.ConfigurationFilePath = configFile);
            services.AddClientConfiguration();
        }, seed => seed["clientConfigurations"]![0]!.Replace(JObject.Parse("""
            { "hostname": "*", "id": 7, "name": "Spool on clients", "general": { "clientMode": "Public" },
              "jobs": { "appendDomain": false, "deleteJobsAfterDays": 3, "maxSizeOfJobsInMb": 200, "mode": "StopBeforeSpooling" },
              "authentication": { "loginMethods": "Builtin" }, "localPrintMonitoring": { "enabled": false, "releaseConditions": "Online", "monitoredPorts": "" },
              "fallbackPrinting": { "enabled": true, "releaseConditions": "Online", "devicePort": { "protocol": "RAW", "port": 9100 }, "printers": [] },
              "printerProvisioning": { "enabled": false } }
            """)));
        await service.StartServicesAsync([.. StandInControl.Connecting, typeof(JobManagerProvider), typeof(LprServer)]);
        Assert.IsType<ServerSpoolManager>(service.Container.Resolve<JobManagerProvider>().JobManager);

        // The administrator moves the LPR port; the fetched configuration is merged into the same file.
        await File.WriteAllTextAsync(configFile, $"[Lpr]\nPort={newPort}\n[Jobs]\nMode=SendAfterSpooling\n");
        var manager = service.Container.Resolve<ClientConfigurationManager>();
        await manager.GetConfigurationAsync(default);

        await ServiceFixture.WaitUntilAsync(() => settings["Jobs:Mode"] == "StopBeforeSpooling" && settings["Lpr:Port"] == newPort.ToString());
        Assert.Equal((7, "Spool on clients"), (manager.ConfigurationId!.Value, manager.ConfigurationName));
        Assert.True(service.Container.Resolve<IStorage>().TryGetValue("MDC", "ConfigurationId", out string id) && id == "7");
        await ServiceFixture.WaitUntilAsync(() => service.Container.Resolve<JobManagerProvider>().JobManager is ClientSpoolManager && Listens(newPort) && !Listens(oldPort));
        Directory.Delete(folder, true);
    }

    [Theory]
    [InlineData(false, PrintServerSourceType.PrintServer)]
    [InlineData(true, PrintServerSourceType.CentralServer)]
    public async Task ServerKindIsToldByTheCentralStatusRoute(bool central, PrintServerSourceType expected)
    {
        // The central server's seed replaces the print server's.
        await using var service = await ServiceFixture.StartAsync(seed: seed =>
        {
            if (central)
            {
                seed.ReplaceAll(JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "central.json"))).Properties());
            }
        });

        var info = await service.Container.Resolve<ServerConnectionProvider>().WaitForServerConnectionInfoAsync(default);

        Assert.Equal((expected, central, service.Server.Port), (info.ServerSourceType, info.IsCentral, info.ConnectionInfo.Port));
        Assert.True(service.Container.Resolve<IStorage>().TryGetValue("ConnectionInfo", "ServerSource", out string stored) && stored == expected.ToString());
    }

    private static bool Listens(int port)
    {
        try
        {
            using var client = new TcpClient();
            client.Connect(IPAddress.Loopback, port);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }
}
