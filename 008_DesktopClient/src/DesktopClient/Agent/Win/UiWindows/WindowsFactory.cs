/*
 * Creates the application's windows on the UI thread through a dispatcher queue captured when the
 * factory is built. Most windows get a child Autofac lifetime scope with their per-window inputs
 * registered as instances, and that scope is disposed when the window closes. Every method except
 * the dummy-window one raises WindowCreated with the new or reused window. OAuth2 dialog windows
 * are kept in a reusable list, so later requests reinitialize the existing window with a new view
 * model, and DisposeAsync disposes those kept windows.
 */
using Autofac;
using Autofac.Features.OwnedInstances;

using CommunityToolkit.WinUI;

using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Win.UiWindows.UserControls;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi.Models.Jobs;

using Microsoft.Extensions.Options;
using Microsoft.UI.Dispatching;

namespace DesktopClient.Agent.Win.UiWindows;

internal class WindowsFactory : IWindowsFactory, IAsyncDisposable
{
    private readonly ILifetimeScope _lifetimeScope;
    private readonly DispatcherQueue _uiDispatcherQueue;

    private readonly AppOptions _appOptions;
    private readonly ITranslationProvider _translationProvider;
    private readonly UserSessionManager _userSessionManager;
    private readonly AccountFormatter _accountFormatter;
    private readonly List<IReusableWindow> _reusableWindows = new();

    public event EventHandler<WindowCreatedEventArgs> WindowCreated;

    public WindowsFactory(
        IOptions<AppOptions> appOptions,
        ITranslationProvider translationProvider,
        UserSessionManager userSessionManager,
        AccountFormatter accountFormatter,
        ILifetimeScope lifetimeScope)
    {
        _lifetimeScope = lifetimeScope;
        // Captures the constructing thread's queue, so the factory must be created on the thread
        // that is to own the windows.
        _uiDispatcherQueue = DispatcherQueue.GetForCurrentThread();

        _appOptions = appOptions.Value;
        _translationProvider = translationProvider;
        _userSessionManager = userSessionManager;
        _accountFormatter = accountFormatter;
    }

    public Task<IWindow> CreateLoginWindow(LoginContextBase ctx)
    {
        // EnqueueAsync runs the delegate on the UI queue and completes the returned task with its
        // result or its exception.
        return _uiDispatcherQueue.EnqueueAsync<IWindow>(() =>
        {
            var scope = _lifetimeScope.BeginLifetimeScope(container =>
            {
                // The login context is registered in the child scope so the resolved window and
                // its dependencies can receive it.
                container.RegisterInstance(ctx);
            });

            var window = scope.Resolve<LoginWindow>();
            WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = window });

            return window;
        });
    }

    public Task<IWindow> CreateCaptureDriversWindow()
    {
        return _uiDispatcherQueue.EnqueueAsync<IWindow>(() =>
         {
             var scope = _lifetimeScope.BeginLifetimeScope();
             var window = scope.Resolve<CapturesDriversWindow>();
             WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = window });

             RegisterDisposeOnClosedHandler(scope, window);

             return window;
         });
    }

    public Task<IWindow> CreateFallbackWindow(FallbackViewModel fallbackViewModel)
    {
        return _uiDispatcherQueue.EnqueueAsync<IWindow>(() =>
        {
            var scope = _lifetimeScope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(fallbackViewModel);
            });

            var window = scope.Resolve<FallbackWindow>();
            RegisterDisposeOnClosedHandler(scope, window);
            WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = window });

            return window;
        });
    }

    public Task<IWindow> CreateJobInteractionWindow(JobInteractionViewModel jobInteractionViewModel)
    {
        return _uiDispatcherQueue.EnqueueAsync<IWindow>(() =>
        {
            var scope = _lifetimeScope.BeginLifetimeScope();
            // Built directly so the caller's view model instance is used, while options and the
            // error provider still come from a scope that closes with the window.
            var window = new JobInteractionWindow(
                scope.Resolve<IOptions<AppOptions>>(),
                _translationProvider,
                scope.Resolve<InteractionUserErrorProvider>(),
                jobInteractionViewModel);

            RegisterDisposeOnClosedHandler(scope, window);
            WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = window });

            return window;
        });
    }

    public Task<IUserScriptInteractionWindow> CreateUserScriptInteractionWindow(Job job, Question question)
    {
        return _uiDispatcherQueue.EnqueueAsync<IUserScriptInteractionWindow>(() =>
        {
            // No scope is created; the window receives the user session current at the moment it
            // is built.
            var window = new ScriptInteractionWindow(
                job,
                question,
                _appOptions,
                _translationProvider,
                _userSessionManager.UserSession,
                _accountFormatter);

            WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = window });

            return window;
        });
    }

    public Task<IWindow> CreateOAuth2Window(LoginContextBase ctx)
    {
        return _uiDispatcherQueue.EnqueueAsync<IWindow>(() =>
        {
            var scope = _lifetimeScope.BeginLifetimeScope(container =>
            {
                container.RegisterInstance(ctx);
            });

            // Takes the first kept window that is an IWindow; only OAuth2 dialog windows are added
            // to this list, so it is the earlier OAuth2 window.
            var reusableWindow = _reusableWindows.Find(window => window is IWindow);
            if (reusableWindow != null)
            {
                // A fresh view model comes from the new scope, so the reused window picks up this
                // call's login context.
                var vm = scope.Resolve<OAuth2ViewModel>();
                reusableWindow.Reinitialize(vm);
                WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = (BaseWindow)reusableWindow });

                return (IWindow)reusableWindow;
            }

            // Resolved through Owned, which gives the window its own nested lifetime within the
            // new scope.
            var newWindow = scope.Resolve<Owned<OAuth2DialogWindow>>().Value;
            WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = newWindow });
            // Kept for reuse by later OAuth2 requests and for disposal in DisposeAsync.
            _reusableWindows.Add(newWindow);

            RegisterDisposeOnClosedHandler(scope, newWindow);

            return newWindow;
        });
    }

    public Task<IWindow> CreateAboutWindow(AboutViewModel aboutViewModel)
    {
        return _uiDispatcherQueue.EnqueueAsync(() =>
        {
            var scope = _lifetimeScope.BeginLifetimeScope(container =>
            {
                container.RegisterInstance(aboutViewModel);
            });

            var window = scope.Resolve<AboutWindow>();
            WindowCreated?.Invoke(this, new WindowCreatedEventArgs { Window = window });

            RegisterDisposeOnClosedHandler(scope, window);

            return (IWindow)window;
        });
    }

    /// <summary>
    /// Unlike the other methods, it returns the concrete type and raises no WindowCreated.
    /// </summary>
    public Task<DummyWindow> CreateDummyWindow()
    {
        return _uiDispatcherQueue.EnqueueAsync(() =>
        {
            var scope = _lifetimeScope.BeginLifetimeScope();
            var window = scope.Resolve<DummyWindow>();

            RegisterDisposeOnClosedHandler(scope, window);

            return window;
        });
    }

    /// <summary>
    /// Ties a child scope to the window's lifetime, so services resolved for the window are
    /// disposed when it closes.
    /// </summary>
    private void RegisterDisposeOnClosedHandler(ILifetimeScope scope, Microsoft.UI.Xaml.Window window)
    {
        window.Closed += windowClosedHandler;
        void windowClosedHandler(object sender, Microsoft.UI.Xaml.WindowEventArgs e)
        {
            // The handler detaches itself before disposing, so the scope is disposed once and the
            // window no longer references the handler.
            window.Closed -= windowClosedHandler;
            scope.Dispose();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Async disposal is preferred when a window offers both; a window implementing neither is
        // skipped.
        foreach (var window in _reusableWindows)
        {
            if (window is IAsyncDisposable asyncDisposable)
                await asyncDisposable.DisposeAsync();
            else if (window is IDisposable disposable)
                disposable.Dispose();
        }
    }
}

/// <summary>
/// Carries the window to WindowCreated subscribers; a reused window is cast to BaseWindow to fit
/// this property.
/// </summary>
internal class WindowCreatedEventArgs : EventArgs
{
    public BaseWindow Window { get; init; }
}
