/*
 * Registers the job processor types with Autofac. JobProcessor, the manager and IppService are
 * each one shared instance, while the parser, the sender and releaser proxies and the sender
 * params factory get a new instance on each resolve. The manager is exposed only through its
 * interfaces, such as IStartableService.
 */
using Autofac;
using DesktopClient.Service.JobProcessor.Ipp;
using DesktopClient.Service.JobProcessor.JobReleaser;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.JobProcessor.JobParser;

namespace DesktopClient.Service.JobProcessor;

public class JobProcessorModule: Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        
        builder.RegisterType<JobProcessor>().SingleInstance();
        builder.RegisterType<JobProcessorManager>().AsImplementedInterfaces().SingleInstance();
        builder.RegisterType<JobParser.JobParser>().AsImplementedInterfaces();
        builder.RegisterType<SenderProxy>().AsImplementedInterfaces();
        builder.RegisterType<JobReleaserProxy>().AsImplementedInterfaces();
        builder.RegisterType<SenderParamsFactory>().AsImplementedInterfaces();
        builder.RegisterType<IppService>().AsImplementedInterfaces().SingleInstance();
    }
}
