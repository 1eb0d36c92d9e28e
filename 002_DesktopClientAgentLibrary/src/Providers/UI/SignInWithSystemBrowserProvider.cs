/*
 * Runs a system-browser sign-in in the background and publishes each state change on the event
 * bus. It can wait a configured delay first, then awaits authentication with a timeout of 3
 * minutes in kiosk mode and 1 minute otherwise. On success a LoginContext also logs the user into
 * the session manager, and the context finishes with the session and the result. Cancellation,
 * timeout and errors all finish the context with nulls, and every case except cancellation also
 * shows a 5-second error notification. DisposeAsync waits for a sign-in already running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Events;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;

namespace DesktopClient.Agent.Library.Providers.UI;

public class SignInWithSystemBrowserProviderOptions
{
    /// <summary>
    /// Null skips the delay and the AwaitingBrowserOpen state.
    /// </summary>
    public TimeSpan? WaitBeforeOpeningBrowser { get; init; }
}

public class BrowserLoginStateChangedEventArgs : EventArgs
{
    /// <summary>
    /// How long the published state is expected to last. It is null for FinishingAuthentication.
    /// </summary>
    public TimeSpan? Timeout { get; init; }
    public BrowserLoginState State { get; init; }
}

public sealed class SignInWithSystemBrowserProvider : IAsyncDisposable
{
    private readonly ILogger _logger;
    private readonly NotificationProvider _notificationProvider;
    private readonly IAuthenticationProvider _authenticationProvider;
    private readonly IOptionsMonitor<GeneralOptions> _generalOptions;
    private readonly ITranslationProvider _translationProvider;
    private readonly UserSessionManager _userSessionManager;
    private readonly IEventBus _eventBus;
    /// <summary>
    /// Only the most recently started task is kept, so disposal waits only for that one.
    /// </summary>
    private Task _task;
    bool _disposed;

    /// <summary>
    /// Read from the options monitor on every access, so a client-mode change takes effect on the
    /// next use.
    /// </summary>
    private TimeSpan BrowserTimeout
    {
        get
        {
            if (_generalOptions.CurrentValue.ClientMode == Shared.Models.ClientMode.Kiosk)
                return TimeSpan.FromMinutes(3); // The time needed to scan a code.
            else
                return TimeSpan.FromMinutes(1); // Time needed to sign-in to an account, it should be rather fast..
        }
    }

    public SignInWithSystemBrowserProvider(
        ILogger<SignInWithSystemBrowserProvider> logger
        , IAuthenticationProvider authenticationProvider
        , IOptionsMonitor<GeneralOptions> generalOptions
        , ITranslationProvider translationProvider
        , NotificationProvider notificationProvider, UserSessionManager userSessionManager, IEventBus eventBus)
    {
        _logger = logger;
        _authenticationProvider = authenticationProvider;
        _generalOptions = generalOptions;
        _translationProvider = translationProvider;
        _notificationProvider = notificationProvider;
        _userSessionManager = userSessionManager;
        _eventBus = eventBus;
    }

    public async ValueTask DisposeAsync()
    {
        // Set before awaiting, so any StartAuthentication call during or after disposal throws
        // ObjectDisposedException.
        _disposed = true;
        // Null when authentication was never started.
        await (_task ?? Task.CompletedTask);
    }

    internal void StartAuthentication(SignInWithSystemBrowserProviderOptions options, LoginContextBase ctx)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);

        // Task.Run returns to the caller at once. The result arrives later through
        // ctx.FinishLoginProcess and the published states.
        _task = Task.Run(() => RunAsync(options, ctx));
    }

    private void PublishStateChanged(BrowserLoginState state, TimeSpan? timeout)
    {
        var args = new BrowserLoginStateChangedEventArgs
        {
            State = state,
            Timeout = timeout,
        };

        _eventBus.Publish(args);
    }

    private async Task RunAsync(SignInWithSystemBrowserProviderOptions options, LoginContextBase ctx)
    {
        // The pattern match unwraps the nullable and runs the delay only when a value is set.
        if (options.WaitBeforeOpeningBrowser is TimeSpan timeout)
        {
            // The delay itself is published as the timeout for this state.
            PublishStateChanged(BrowserLoginState.AwaitingBrowserOpen, options.WaitBeforeOpeningBrowser);
            try
            {
                // if there was something to cancel, it would be done before this point.
                await Task.Delay(timeout, cancellationToken: ctx.CancellationToken);
            }
            catch (OperationCanceledException)
            {
                _logger.LogInformation("Logging failed, a user cancelled the login process.");
                // Cancelling during the delay ends the attempt before the browser step, with null
                // session and result and no notification.
                ctx.FinishLoginProcess(null, null);
                return;
            }
        }

        PublishStateChanged(BrowserLoginState.AwaitingAuthentication, BrowserTimeout);
        DesktopClient.Shared.Models.Notification? errorNotif = null;
        try
        {
            // The same mode-dependent timeout that was just published is passed to the sign-in,
            // together with the context's cancellation token.
            var result = await _authenticationProvider.WithSignInAsync(BrowserTimeout, ctx.CancellationToken);


            // Only a LoginContext starts a session. Other context types get the authentication
            // result without a session login.
            if (ctx is LoginContext)
                await _userSessionManager.LoginAsync(result, ctx.CancellationToken);

            PublishStateChanged(BrowserLoginState.FinishingAuthentication, null);
            // The session comes from the manager, so for non-LoginContext contexts it is whatever
            // session is current.
            ctx.FinishLoginProcess(_userSessionManager.UserSession, result);
            return;
        }
        catch (OperationCanceledException)
        {
            // User cancellation leaves errorNotif null, so no error notification appears.
            _logger.LogInformation("Logging failed, a user cancelled the login process.");
        }
        catch (AuthorizationCodeTimeoutException)
        {
            errorNotif = new(
                _translationProvider.GetTranslation("Notification.LoginFailed.Title"),
                _translationProvider.GetTranslation("Notification.LoginFailed.DetailTimeout"),
                TimeoutSec: 5
            );
            _logger.LogWarning("Logging failed, a user didn't manage to finish authentication process in time.");
        }
        catch (AuthorizationCodeException ex)
        {
            errorNotif = new(
                _translationProvider.GetTranslation("Notification.LoginFailed.Title"),
                _translationProvider.GetTranslation("Notification.LoginFailed.Detail"),
                BodyParam: new[] {ex.ErrorDescription},
                TimeoutSec: 5
            );
            _logger.LogWarning("Logging failed | Error={Error} | ErrorDescription={ErrorDescription}", ex.Error, ex.ErrorDescription);
        }
        catch (Exception ex)
        {
            errorNotif = new(
                _translationProvider.GetTranslation("Notification.LoginFailed.Title"),
                _translationProvider.GetTranslation("Notification.LoginFailed.Detail"),
                BodyParam: new[] { ex.Message },
                TimeoutSec: 5
            );
            _logger.LogWarning(ex, "Logging failed");
        }

        if (errorNotif != null)
        {
            _notificationProvider.ShowNonInteractiveNotification(errorNotif);
        }
        // Every failure path reaches this line, so the context always finishes with nulls when
        // sign-in fails after the delay.
        ctx.FinishLoginProcess(null, null);
    }
}
