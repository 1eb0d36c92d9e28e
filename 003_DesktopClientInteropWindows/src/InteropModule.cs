using Autofac;
using DesktopClient.Interop.Windows;
using DesktopClient.Interop.Windows.Spooler;

namespace DesktopClient.Interop;

/// <summary>
/// Registers the Windows spooler and PrintUI wrappers; registers nothing on other systems.
/// </summary>
public class InteropModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        if (!OperatingSystem.IsWindows())
            return;

        builder.RegisterType<PortsApi>().As<IPortsApi>();
        builder.RegisterType<PrintersApi>().As<IPrintersApi>();
        builder.RegisterType<DriversApi>().As<IDriversApi>();
        builder.RegisterType<PrintUiApi>().As<IPrintUiApi>();
    }
}
