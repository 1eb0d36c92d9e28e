/*
 * Tracks the user session through a strategy chosen by client mode and republishes its login and
 * logout events, along with a state flag. OnInitializingAsync must run first: it creates the
 * strategy, hooks its events and subscribes to option changes; before that, LoginAsync throws and
 * the other calls complete at once. When the client mode changes, the old strategy is logged out
 * and unhooked, then a new one is created and initialized. Calls made while that switch is in
 * progress see no strategy and behave as if the manager were not initialized.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Logging;
using Sellerex;
using Sellerex.Options;

namespace DesktopClient.Agent.Library.SessionManagment;

public sealed class UserSessionManager(
    ILogger<UserSessionManager> logger,
    UserSessionManagerStrategyFactory strategyFactory,
    OptionsMonitorExtended<GeneralOptions> generalOptions
): IAsyncInitializable, IDisposable
{
    public event EventHandler<UserSession>? UserLogged;
    public event EventHandler? UserLogout;

    public event EventHandler<UserSessionStateChangedEventArgs>? StateChanged;

    private ManagerStrategy? _strategy;

    public UserSessionState State { get; private set; } = UserSessionState.LoggedOut;
    /// <summary>
    /// Null whenever there is no strategy or the strategy has no session, so IsLoggedIn is false
    /// during a mode switch.
    /// </summary>
    public UserSession? UserSession => _strategy?.UserSession;

    public bool IsLoggedIn => UserSession is not null;
    public bool IsLoggedOut => UserSession is null;

    private readonly object _lock = new();

    /// <summary>
    /// async void because the options callback is a plain delegate; errors from the old strategy's
    /// logout and the new strategy's initialization are caught and logged.
    /// </summary>
    async void OnOptionsChanged(GeneralOptions options)
    {
        // Only a ClientMode change matters; any other option edit returns here and leaves the
        // strategy untouched.
        if (_currentOptions.ClientMode == options.ClientMode)
            return; //Client mode not change, so nothing to do.

        logger.LogInformation("Client mode changed. | Old={OldMode}, New={NewMode}",
            _currentOptions.ClientMode, options.ClientMode);

        _currentOptions = options;

        ManagerStrategy? newStrategy;

        ManagerStrategy? oldStrategy;

        //Move current strategy to variable and clear it
        lock(_lock)
        {
            // Clearing the field first makes concurrent calls see no strategy rather than one that
            // is being logged out.
            oldStrategy = _strategy;
            _strategy = null;
        }

        if (oldStrategy is not null)
        {
            try
            {
                await oldStrategy.LogoutAsync();
            }
            catch(Exception ex)
            {
                logger.LogWarning(ex, "Error logging out old strategy");
            }

            // Unhooked after logout so that the old strategy's logout event still reaches
            // subscribers and updates State.
            oldStrategy.UserLogged -= OnUserLogged;
            oldStrategy.UserLogout -= OnUserLogout;
        }

        //Create, initialize and set new strategy
        lock(_lock)
        {
            // Create runs only after the old strategy has logged out, because the factory disposes
            // the previous strategy's scope.
            newStrategy = strategyFactory.Create();
            newStrategy.UserLogged += OnUserLogged;
            newStrategy.UserLogout += OnUserLogout;

            _strategy = newStrategy;
        }

        try
        {
            await newStrategy.OnInitializingAsync();
        }
        catch(Exception ex)
        {
            logger.LogError(ex, "Failed to initialize new strategy.");
        }
    }

    void OnUserLogout(object? sender, EventArgs e)
    {
        State = UserSessionState.LoggedOut;
        UserLogout?.Invoke(this, e);
        StateChanged?.Invoke(this, new UserSessionStateChangedEventArgs(State));
    }

    void OnUserLogged(object? sender, UserSession e)
    {
        State = UserSessionState.LoggedIn;
        UserLogged?.Invoke(this, e);
        StateChanged?.Invoke(this, new UserSessionStateChangedEventArgs(State));
    }

    /// <summary>
    /// Must be called before LoginAsync; it also starts watching options, a subscription that
    /// Dispose releases.
    /// </summary>
    public Task OnInitializingAsync()
    {
        lock(_lock)
        {
            _strategy = strategyFactory.Create();
            _strategy.UserLogged += OnUserLogged;
            _strategy.UserLogout += OnUserLogout;

            _optionsChanged = generalOptions.OnChange(OnOptionsChanged);

            // The task is started inside the lock but awaited by the caller outside it, so the
            // lock only covers starting the call.
            return _strategy.OnInitializingAsync();
        }
    }

    public Task OnReconnectingAsync()
    {
        lock(_lock)
        {
            return _strategy?.OnReconnectingAsync() ?? Task.CompletedTask;
        }
    }

    public Task LoginAsync(AuthenticationResult authResult, CancellationToken ct)
    {
        lock(_lock)
        {
            if (_strategy is null)
                throw new InvalidOperationException("UserSessionManager is not initialized.");

            return _strategy.LoginAsync(authResult, ct);
        }
    }

    public Task LogoutAsync()
    {
        lock(_lock)
        {
            return _strategy?.LogoutAsync() ?? Task.CompletedTask;
        }
    }

    private IDisposable? _optionsChanged;
    private GeneralOptions _currentOptions = generalOptions.CurrentValue;
    /// <summary>
    /// Only stops watching options; the current strategy is neither logged out nor disposed here.
    /// </summary>
    public void Dispose()
    {
        _optionsChanged?.Dispose();
    }
}
