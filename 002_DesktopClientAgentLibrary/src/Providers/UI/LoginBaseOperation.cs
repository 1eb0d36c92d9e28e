/*
 * Mirrors the system-browser login state received from the event bus into the operation's Detail
 * text, as a base for login operations. Each state change stores the new state and timeout, adds a
 * Cancel command bound to Cts, and refreshes the text. Except while authentication is finishing,
 * it also starts a one-second timer that counts the timeout down and refreshes the text again. The
 * state and the countdown are shared by the event callback and the timer thread under _lock.
 * Dispose ends the subscription and stops the timer.
 */
using DesktopClient.Shared.Events;
using DesktopClient.Shared.Providers;
using System.Timers;
using CommunityToolkit.Mvvm.Input;
using DesktopClient.Agent.Library.Services.Operations;
using Humanizer;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Providers.UI;

public abstract class LoginBaseOperation : Operation
{
    private readonly IDisposable _loginSystemBrowserStateChanged;
    private readonly ITranslationProvider _translationProvider;
    private readonly System.Timers.Timer _updateDetailTimer;

    protected RequestOptions Options { get; }

    protected CancellationTokenSource Cts { get; } = new();

    private BrowserLoginState? _systemBrowserLoginState;
    private TimeSpan? _countdown;

    private readonly object _lock = new();

    protected LoginBaseOperation(ILogger logger, ITranslationProvider translationProvider, IEventBus eventBus, RequestOptions requestOptions)
    {
        _translationProvider = translationProvider;

        _updateDetailTimer = new System.Timers.Timer(TimeSpan.FromSeconds(1));
        _updateDetailTimer.Elapsed += OnUpdateDetailElapsed;

        Options = requestOptions;
        // set subscription to external browser authentication state event
        _loginSystemBrowserStateChanged = eventBus.Subscribe<BrowserLoginStateChangedEventArgs>(e =>
        {
            // A failing handler is logged and not thrown out of the subscription callback.
            try
            {
                OnLoginSystemBrowserStateChanged(e);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, $"{nameof(OnLoginSystemBrowserStateChanged)} failed.");
            }
        });
    }

    private void OnLoginSystemBrowserStateChanged(BrowserLoginStateChangedEventArgs e)
    {
        // The timer is stopped first, so no tick can decrement the countdown while the new timeout
        // is being stored.
        _updateDetailTimer.Stop();


        lock (_lock)
        {
            _systemBrowserLoginState = e.State;
            _countdown = e.Timeout;
            // Created only on the first state change; later changes keep the same Cancel command.
            InteractiveCommand ??= new OperationInteractiveCommand(_translationProvider.GetTranslation("Button.Cancel.Text"), new RelayCommand(Cts.Cancel));
        }

        UpdateDetail();

        if (e.State is not BrowserLoginState.FinishingAuthentication)
        {
            _updateDetailTimer.Start();
        }

        // Only the AwaitingBrowserOpen state asks for the state window to be activated.
        if (e.State is BrowserLoginState.AwaitingBrowserOpen)
        {
            RequestStateWindowActivation();
        }
    }

    private void OnUpdateDetailElapsed(object? sender, ElapsedEventArgs eventArgs)
    {
        lock (_lock)
        {
            // Example: a 30 s timeout shows 29 seconds after the first tick. Once fewer than 1 s
            // remain, the text is no longer refreshed, though the timer keeps running.
            _countdown = _countdown?.Subtract(TimeSpan.FromSeconds(1));
            if (_countdown.Value.TotalSeconds < 1)
            {
                return;
            }
        }

        UpdateDetail();
    }

    private void UpdateDetail()
    {
        string detail;
        lock (_lock)
        {
            // Any state other than the two awaiting ones, including null, maps to the finishing
            // text.
            var translationKey = _systemBrowserLoginState switch
            {
                BrowserLoginState.AwaitingBrowserOpen => "Operation.Login.AwaitingBrowserOpen",
                BrowserLoginState.AwaitingAuthentication => "Operation.Login.AwaitingBrowserAuthentication",
                _ => "Operation.Login.FinishingAuthentication"
            };

            var translation = _translationProvider.GetTranslation(translationKey);
            // maxUnit Second keeps the countdown in seconds, so 90 s shows as 90 seconds rather
            // than as minutes; precision 1 prints a single unit.
            detail = _systemBrowserLoginState is BrowserLoginState.FinishingAuthentication
                ? translation
                : string.Format(translation, _countdown.Value.Humanize(1, maxUnit: TimeUnit.Second, minUnit: TimeUnit.Millisecond));
        }

        Detail = detail;
        Updated();
    }

    protected override void Dispose(bool disposing)
    {
        _loginSystemBrowserStateChanged.Dispose();
        _updateDetailTimer?.Stop();
        _updateDetailTimer?.Dispose();
        base.Dispose(disposing);
    }
}
