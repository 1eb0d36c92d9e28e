/*
 * Autofac module wiring the IPC client. One NamedPipeClient is registered under every interface it
 * implements, so IpcClient, ServiceCaller and all subscriber proxies share a single pipe. The
 * caller proxies and generic subscriber proxies are created once per lifetime scope.
 */
using Autofac;
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Ipc.Client.NamedPipes;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Ipc.Common.Messaging;
using DesktopClient.Ipc.Common.Services;

namespace DesktopClient.Ipc.Client;

public class IpcClientModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        
        builder.RegisterType<NamedPipeClient>().AsImplementedInterfaces().SingleInstance();
        // Qualified because Common.Services, which also defines a ServiceCaller, is imported too.
        builder.RegisterType<Services.ServiceCaller>().AsSelf().As<IServiceCaller>().SingleInstance();
        builder.RegisterType<ServiceManager>().AsSelf().SingleInstance();
        builder.RegisterType<IpcClient>().AsSelf().SingleInstance();
        builder.RegisterGeneric(typeof(CallerProxy<>)).As(typeof(ICallerProxy<>)).InstancePerLifetimeScope();
        // No lifetime is given, so Autofac's default applies: each resolve creates a new proxy,
        // and each one hooks the shared client's events in its constructor.
        builder.RegisterType<SubscriberProxy<Shared.Services.ILocalSubscriber>>().As<ILocalSubscriberProxy>();
        builder.RegisterType<NamedPipeFactory>().AsSelf().SingleInstance();
        builder.RegisterGeneric(typeof(SubscriberProxy<>)).As(typeof(SubscriberProxy<>)).As(typeof(IServerMessagesProxy<>)).InstancePerLifetimeScope();
    }
}
