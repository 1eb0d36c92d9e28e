/*
 * Registers the IPC server's components with Autofac. Nearly all are single instances shared
 * across the container, so the pipe server, service caller and messaging client each keep one set
 * of connection and subscription state. Only the generic CallerProxy is created per lifetime
 * scope. AsImplementedInterfaces exposes IpcServer and the pipe server through every interface
 * they implement, such as IStartableService and IServer.
 */
using Autofac;

namespace DesktopClient.Ipc.Server;

public class IpcServerModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);

        builder.RegisterType<NamedPipes.NamedPipeServer>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<IpcServer>()
            .AsSelf()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<Common.Services.ServiceManager>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterType<Services.ServiceCaller>()
            .AsSelf()
            .As<Services.IServiceCaller>()
            .SingleInstance();

        builder.RegisterType<Messaging.SubscriberProxy>()
            .As<Messaging.ISubscriberProxy>()
            .SingleInstance();

        builder.RegisterType<Messaging.LocalMessagingClient>()
            .AsImplementedInterfaces()
            .SingleInstance();

        builder.RegisterType<Common.Messaging.NamedPipeFactory>()
            .AsSelf()
            .SingleInstance();

        builder.RegisterGeneric(typeof(Services.CallerProxy<>))
            .As(typeof(Services.ICallerProxy<>))
            .InstancePerLifetimeScope();
    }
}
