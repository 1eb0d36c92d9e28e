/*
 * Base for login view models that closes the login UI after inactivity and wraps the shared
 * authentication flow. In PublicMyPrintJobs client mode, a timer set to the configured interaction
 * timeout raises CloseRequested when it elapses. In other modes there is no timer, so the start
 * and stop helpers do nothing. AuthenticateAsync pauses the timer, runs the supplied
 * authentication, stores the session unless reauthenticating, hands the result to the login
 * context and raises CloseRequested on the UI thread. On failure it calls the error handler and
 * restarts the timer.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.SessionManagment.Public;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace DesktopClient.Agent.Library.ViewModels
{
    public class BaseLoginViewModel : NotifyPropertyModel, IDisposable
    {
        private bool _disposedValue;
        /// <summary>
        /// Null outside public mode. A System.Timers.Timer restarts after each interval by default
        /// and raises Elapsed on a thread-pool thread.
        /// </summary>
        private readonly System.Timers.Timer? _timer;

        public event EventHandler? CloseRequested;

        protected UserSessionManager UserSessionManager { get; }
        protected IAuthenticationProvider AuthenticationProvider { get; }
        protected LoginContextBase LoginContext { get; set; }
        protected IUiThreadProvider UiThreadProvider { get; }

        public BaseLoginViewModel(
            GeneralOptions generalOptions,
            PublicClientOptions publicClientOptions,
            UserSessionManager userSessionManager,
            IAuthenticationProvider authenticationProvider,
            LoginContextBase loginContext,
            IUiThreadProvider uiThreadProvider)
        {
            if (generalOptions.ClientMode == ClientMode.PublicMyPrintJobs)
            {
                _timer = new System.Timers.Timer(publicClientOptions.InteractionTimeout.TotalMilliseconds);
                _timer.Elapsed += OnTimerElapsed;
                _timer.Start();
            }

            UserSessionManager = userSessionManager;
            AuthenticationProvider = authenticationProvider;
            LoginContext = loginContext;
            UiThreadProvider = uiThreadProvider;
        }

        private void OnTimerElapsed(object? sender, ElapsedEventArgs e)
        {
            // Runs on the timer's thread, not through UiThreadProvider, so CloseRequested handlers
            // can be called off the UI thread on this path.
            RaiseCloseRequestEvent();
        }

        protected void RaiseCloseRequestEvent()
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }

        protected void StartInteractivityTimeoutTimer()
        {
            _timer?.Start();
        }

        protected void StopInteractivityTimeoutTimer()
        {
            _timer?.Stop();
        }

        protected async Task AuthenticateAsync(Func<Task<AuthenticationResult>> authFunc, Func<Exception, Task> errorHandler)
        {
            StopInteractivityTimeoutTimer();

            try
            {
                AuthenticationResult authResult = await authFunc();

                if (LoginContext is not ReauthenticationContext)
                {
                    // Do not store local session if its reauthentication
                    await UserSessionManager.LoginAsync(authResult, CancellationToken.None);
                }

                // For reauthentication LoginAsync is skipped, so this receives the session the
                // manager already held, together with the new result.
                LoginContext.FinishLoginProcess(UserSessionManager.UserSession, authResult);

                // Unlike the timer path, this close request goes through the UI thread provider.
                await UiThreadProvider.InvokeAsync(RaiseCloseRequestEvent);
            }
            catch (Exception exception)
            {
                await errorHandler(exception);
                // Restarts the inactivity countdown after a failed attempt. It runs only after
                // errorHandler completes and does nothing when there is no timer.
                StartInteractivityTimeoutTimer();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops; the timer is the only resource
            // released here.
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _timer?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
