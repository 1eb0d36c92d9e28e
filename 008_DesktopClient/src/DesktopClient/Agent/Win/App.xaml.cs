using DesktopClient.Agent.Library;
using DesktopClient.Agent.Win.Startup;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Xaml;

namespace DesktopClient.Agent.Win;

/// <summary>
/// Tray application without a main window: it loads the resources, builds the container and starts
/// the core service on the UI thread.
/// </summary>
public partial class App : Application
{
    public App()
    {
        // Configuration files and icons are read relative to the current directory, which an
        // autostart launch does not set to the application folder.
        Environment.CurrentDirectory = AppContext.BaseDirectory;

        // The resources must exist before BootStrapper.Start: ContextMenuService is built with the
        // container and reads the XamlUICommand resources.
        InitializeComponent();

        // No window stays open, so the process ends only through Exit.
        DispatcherShutdownMode = DispatcherShutdownMode.OnExplicitShutdown;
    }

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        // The container is built and the core service started on the UI thread, because windows,
        // providers and the tray icon capture its dispatcher queue when created.
        try
        {
            var serviceProvider = BootStrapper.Start();
            await serviceProvider.GetRequiredService<CoreService>().StartAsync(CancellationToken.None);
        }
        catch (Exception ex)
        {
            Environment.FailFast("Starting the agent failed.", ex);
        }
    }
}
