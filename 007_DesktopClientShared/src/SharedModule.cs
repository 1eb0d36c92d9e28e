using System.Runtime.InteropServices;
using Autofac;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Convertors;
using DesktopClient.Shared.Events;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Sellerex.Async;
using Sellerex.Options;
using Sellerex.Storage;

namespace DesktopClient.Shared;

/// <summary>
/// Registers the shared services the service and both agents resolve: REST clients and their
/// OAuth2 plumbing, storages, JSON settings, certificate validation, hostname and the event bus.
/// </summary>
public class SharedModule : Autofac.Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        // Hostname per OS; nothing is registered on other systems.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            builder.RegisterType<HostnameProviderWindows>().As<IHostnameProvider>().SingleInstance();
            builder.RegisterType<DomainNameProvider>().As<IDomainNameProvider>().SingleInstance();
            builder.RegisterType<UpnFormatProvider>().As<IUsernameFormatter>().SingleInstance();
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            builder.RegisterType<HostnameProviderMac>().As<IHostnameProvider>().SingleInstance();
        }

        builder.RegisterType<IpAddressProvider>().SingleInstance();

        // Storages: service.ini (IStorage) and storage.dat (SecureJsonStorage) on the file providers
        // the host registers.
        builder.RegisterType<IniStorage>().As<IStorage>().SingleInstance();
        builder.RegisterType<SecureJsonStorage>().SingleInstance();
        builder.RegisterType<SystemTemporaryStorage>().As<ITemporaryStorage>().SingleInstance();

        // The agents have no generic host; options that depend on the environment need one. A host's
        // own environment stays the default.
        builder.Register(_ => new HostingEnvironment
            {
                EnvironmentName = Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT") ?? Environments.Production,
                ApplicationName = AppDomain.CurrentDomain.FriendlyName,
                ContentRootPath = AppContext.BaseDirectory
            })
            .As<IHostEnvironment>().PreserveExistingDefaults().SingleInstance();

        builder.RegisterGeneric(typeof(OptionsMonitorExtended<>)).SingleInstance();
        builder.RegisterType<RandomDelayedExecutorFactory>().SingleInstance();
        builder.RegisterType<ServerSyncCoordinator>().AsSelf().SingleInstance();
        builder.RegisterType<EventBus>().As<IEventBus>().SingleInstance();

        // Wire format of the messaging socket and the IPC.
        builder.Register(_ => new JsonSettings(new CamelCasePropertyNamesContractResolver(), new JsonConverter[]
            {
                new OpCodeConvertor(),
                new FilterConvertor(),
                new HashValueConvertor(),
                new PrinterConfigurationConverter(),
                new AuthenticatorConverter(),
                new X509Certificate2Convertor()
            }))
            .SingleInstance();
        builder.RegisterType<Configuration.JsonSerializerSettings>()
            .As<Newtonsoft.Json.JsonSerializerSettings>()
            .SingleInstance();

        // REST clients and the OAuth2 tokens and client registrations behind them.
        builder.RegisterType<RestClientApiV3PrintServer>().AsSelf().SingleInstance();
        builder.RegisterType<RestClientApiV2Central>().AsSelf().SingleInstance();
        builder.RegisterGeneric(typeof(OAuth2TokenClient<>)).SingleInstance();
        builder.RegisterGeneric(typeof(TokenManager<>)).As(typeof(ITokenManager<>)).SingleInstance();
        builder.RegisterGeneric(typeof(ClientInfoProvider<>)).As(typeof(IClientInfoProvider<>)).SingleInstance();
        builder.RegisterType<TokenStorage>().As<ITokenStorage>()
            .WithParameter("sectionName", "OAuth2Tokens").SingleInstance();
        builder.RegisterType<ClientInfoStorage>().As<IClientInfoStorage>()
            .WithParameter("sectionName", "OAuth2Clients").SingleInstance();

        builder.RegisterType<CertificateValidator>().SingleInstance();
        // The HTTP client factory disposes its primary handlers, so each resolve gets a new one.
        builder.RegisterType<HttpClientHandlerWithoutCertVadiation>().ExternallyOwned();
    }
}
