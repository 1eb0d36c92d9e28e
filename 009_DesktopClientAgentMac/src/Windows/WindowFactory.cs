/*
 * Creates the agent's windows, each in its own Autofac child lifetime scope. The arguments a
 * window needs are registered into that scope so the controller's constructor receives them. The
 * controller is resolved on the UI thread, and the scope is disposed when the window raises
 * WindowClosed. Job-interaction and login windows are resolved as Owned instances through the
 * synchronous InvokeOnMainThread; the other windows are resolved through
 * IUiThreadProvider.InvokeAsync. Each method returns only after its window exists.
 */
using Autofac;
using Autofac.Features.OwnedInstances;
using AppKit;
using Foundation;
using DesktopClient.Agent.Library;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Agent.Mac.Windows.UploadDrivers;
using DesktopClient.Agent.Mac.Windows.JobInteraction;
using DesktopClient.Agent.Mac.Windows.Login;
using DesktopClient.Agent.Mac.Windows.ScriptInteraction;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;
using DesktopClient.Agent.Mac.Windows.Fallback;
using DesktopClient.Agent.Mac.About;

namespace DesktopClient.Agent.Mac.Windows;

class WindowFactory : IWindowsFactory
{
    private readonly ILifetimeScope _lifetimeScope;
    private readonly IUiThreadProvider _uiThreadProvider;

    public WindowFactory(IUiThreadProvider uiThreadProvider, ILifetimeScope lifetimeScope)
    {
        _lifetimeScope = lifetimeScope;
        _uiThreadProvider = uiThreadProvider;
    }

    public Task<IWindow> CreateJobInteractionWindow(JobInteractionViewModel jobInteractionViewModel)
    {
        // The child scope makes this view model resolvable for this window only, and it is
        // released together with the window.
        ILifetimeScope scope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.RegisterInstance(jobInteractionViewModel);
        });

        JobNotificationWindowController window = null!;
        // InvokeOnMainThread waits for the delegate to finish, so window is assigned before it is
        // used below.
        NSRunningApplication.CurrentApplication.InvokeOnMainThread(
            () =>
            {
                // Only the Value of the Owned wrapper is kept.
                window = scope.Resolve<Owned<JobNotificationWindowController>>().Value;
            }
        );

        RegisterDisposeOnClosedHandler(scope, window);

        return Task.FromResult((IWindow)window);
    }

    public Task<IWindow> CreateLoginWindow(LoginContextBase ctx)
    {
        ILifetimeScope scope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.RegisterInstance(ctx);
        });

        LoginWindowController window = null!;
        NSRunningApplication.CurrentApplication.InvokeOnMainThread(
            () =>
            {
                window = scope.Resolve<Owned<LoginWindowController>>().Value;
            }
        );
        // The base controller raises WindowWillClose before WindowClosed, so the window is
        // disposed before its scope.
        window.WindowWillClose += (s, e) =>
        {
            window?.Dispose();
        };

        RegisterDisposeOnClosedHandler(scope, window);

        return Task.FromResult((IWindow)window);
    }

    public async Task<IUserScriptInteractionWindow> CreateUserScriptInteractionWindow(Job job, Question question)
    {
        IUserScriptInteractionWindow window = null!;
        ILifetimeScope scope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.RegisterInstance(question);
            container.RegisterInstance(job);
        });

        // Awaited so the window exists before the close handler is attached to it.
        await _uiThreadProvider.InvokeAsync(() =>
        {
            window = scope.Resolve<UserInteractionWindowController>();
        });

        RegisterDisposeOnClosedHandler(scope, window);

        return window;
    }

    public async Task<IWindow> CreateOAuth2Window(LoginContextBase ctx)
    {
        IWindow window = null!;

        ILifetimeScope scope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.RegisterInstance(ctx);
        });

        await _uiThreadProvider.InvokeAsync(() =>
        {
            window = scope.Resolve<OAuth2WindowController>();
        });

        RegisterDisposeOnClosedHandler(scope, window);

        return window;
    }

    public async Task<IWindow> CreateFallbackWindow(FallbackViewModel fallbackViewModel)
    {
        IWindow window = null!;

        ILifetimeScope scope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.RegisterInstance(fallbackViewModel);
        });

        await _uiThreadProvider.InvokeAsync(() =>
        {
            window = scope.Resolve<FallbackWindowController>();
        });

        RegisterDisposeOnClosedHandler(scope, window);

        return window;
    }

    public async Task<IWindow> CreateCaptureDriversWindow()
    {
        IWindow window = null!;

        // Nothing is registered here; the scope only bounds the lifetime of what is resolved for
        // this window.
        ILifetimeScope scope = _lifetimeScope.BeginLifetimeScope();

        await _uiThreadProvider.InvokeAsync(() =>
        {
            window = scope.Resolve<CaptureDriversWindowController>();
        });

        RegisterDisposeOnClosedHandler(scope, window);

        return window;
    }

    public async Task<IWindow> CreateAboutWindow(AboutViewModel aboutViewModel)
    {
        IWindow window = null!;

        ILifetimeScope scope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.RegisterInstance(aboutViewModel);
        });

        await _uiThreadProvider.InvokeAsync(() =>
        {
            window = scope.Resolve<AboutWindowController>();
        });

        RegisterDisposeOnClosedHandler(scope, window);

        return window;
    }

    /// <summary>
    /// Attaches a one-shot handler: it unsubscribes itself and then disposes the scope, which
    /// releases the components that scope created, so a repeated WindowClosed does nothing.
    /// </summary>
    private void RegisterDisposeOnClosedHandler(ILifetimeScope scope, IWindow window)
    {
        void DisposeScopeOnClosed(object? sender, EventArgs e)
        {
            window.WindowClosed -= DisposeScopeOnClosed;
            scope.Dispose();
        }

        window.WindowClosed += DisposeScopeOnClosed;
    }
}
