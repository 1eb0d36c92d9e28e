/*
 * Builds the Autofac registrations for the printer driver core. It picks the Windows or macOS
 * implementation set from the runtime OS and throws NotImplementedException on any other OS. The
 * core service and the model repositories are single instances. The other types use Autofac's
 * default of a new instance per dependency.
 */
using Autofac;
using DesktopClient.Interop;
using Microsoft.Extensions.Logging;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace PrinterDriverCore;

public class PrinterDriverCoreModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        builder.RegisterModule<InteropModule>();

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            InitWindows(builder);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            InitMacOs(builder);
        }
        else
        {
            // No implementations exist beyond Windows and macOS, so building the container fails
            // on other systems.
            throw new NotImplementedException();
        }

        builder.RegisterType<UninstallCleanup>().AsImplementedInterfaces();

        // Registered as a single instance, so every interface it implements resolves to one object
        // that shares the lock, the started flag and the progress result.
        builder.RegisterType<PrinterDriverCore>()
            .AsImplementedInterfaces()
            .SingleInstance();
    }

    [SupportedOSPlatform("macos")]
    private void InitMacOs(ContainerBuilder builder)
    {
        builder.RegisterType<MacOs.PrinterManager>()
            .AsImplementedInterfaces();
        
        builder.RegisterType<MacOs.PpdModelsRepository>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();
        
        builder.RegisterType<MacOs.DriverManager>()
            .AsImplementedInterfaces();
        
        builder.RegisterType<MacOs.PlatformCompatibilityComparer>()
            .AsImplementedInterfaces();
        
        // Registered only as itself because consumers such as the configuration and driver
        // managers take the concrete type.
        builder.RegisterType<MacOs.DriverStoreRepository>()
            .AsSelf();
        
        builder.RegisterType<MacOs.ConfigurationManager>()
            .AsImplementedInterfaces();
        
        builder.RegisterType<MacOs.PpdModelsRepositoryOptions>()
            .AsSelf();
    }

    [SupportedOSPlatform("windows")]
    private void InitWindows(ContainerBuilder builder)
    {
        builder.RegisterType<Windows.PrinterManager>()
            .AsImplementedInterfaces();
        
        // Registered both as itself and as its interfaces. Because it is a single instance, the
        // DriverManager that takes the concrete type gets the same object that StartAsync
        // initializes through the interface.
        builder.RegisterType<Windows.PrintersDriversModelRepository>()
            .AsImplementedInterfaces()
            .AsSelf()
            .SingleInstance();
        
        builder.RegisterType<Windows.DriverManager>()
            .AsImplementedInterfaces()
            .As<Windows.DriverManager>();
        
        builder.RegisterType<Windows.PlatformCompatibilityComparer>()
            .AsImplementedInterfaces();
        
        builder.RegisterType<Windows.DriverStoreRepository>()
            .AsSelf();
        
        builder.RegisterType<Windows.ConfigurationManager>()
            .AsImplementedInterfaces();
    }
}
