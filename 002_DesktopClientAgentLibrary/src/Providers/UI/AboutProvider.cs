/*
 * Opens the About window: a child Autofac scope resolves the view model, which is initialized
 * before the window factory builds the window and shows it.
 */
using Autofac;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;

namespace DesktopClient.Agent.Library.Providers.UI;

public class AboutProvider
{
    private readonly IWindowsFactory _windowsFactory;
    private readonly ILifetimeScope _lifetimeScope;

    public AboutProvider(IWindowsFactory windowsFactory, ILifetimeScope lifetimeScope)
    {
        _windowsFactory = windowsFactory;
        _lifetimeScope = lifetimeScope;
    }

    public async Task ShowAboutAsync()
    {
        using var scope = _lifetimeScope.BeginLifetimeScope();
        var aboutViewModel = scope.Resolve<AboutViewModel>();
        // Initialization is awaited first, so the window is created from a view model that has
        // already loaded its data.
        await aboutViewModel.InitializeAsync();
        var window = await _windowsFactory.CreateAboutWindow(aboutViewModel);
        window.Show();
    }
}
