/*
 * Fronts the active authentication strategy. On initialization it asks the factory for a strategy
 * that matches the current client mode, subscribes to that strategy's login and logout events and
 * re-raises them as its own. Its own handlers turn those events into AuthenticationState updates
 * followed by StateChanged. Login, logout and connecting calls pass straight to the strategy, so
 * OnInitializingAsync must run first. When the configured client mode changes, the current user is
 * logged out, the strategy is dropped and ReinitializationNeeded asks the owner to initialize
 * again.
 */
using Autofac;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Services.Authentication
{
    public class AuthenticationService : IDisposable, IAsyncInitializable
    {
        private AuthenticationStrategy? _strategy;
        private bool _disposedValue;
        private GeneralOptions _currentOptions;
        private readonly ILifetimeScope _lifetimeScope;
        private readonly ILogger _logger;
        private readonly AuthenticationStrategyFactory _authenticationStrategyFactory;
        private readonly IDisposable? _optionsChanged;

        public bool IsLoggedIn => AuthenticationState == AuthenticationServiceState.LoggedIn;
        public bool IsLoggedOut => AuthenticationState == AuthenticationServiceState.LoggedOut;
        public UserSession? UserSession => _strategy?.UserSession;
        /// <summary>
        /// Writing this public setter changes the state without raising StateChanged, unlike the
        /// login and logout handlers.
        /// </summary>
        public AuthenticationServiceState AuthenticationState { get; set; } = AuthenticationServiceState.LoggedOut;

        public event EventHandler? ReinitializationNeeded;
        public event EventHandler<AuthenticationServiceState>? StateChanged;
        public event EventHandler<UserSession>? UserLogged;
        public event EventHandler? UserLogout;

        public AuthenticationService(ILogger<AuthenticationService> logger, ILifetimeScope lifetimeScope, IOptionsMonitor<GeneralOptions> options, AuthenticationStrategyFactory authenticationStrategyFactory)
        {
            _logger = logger;
            _authenticationStrategyFactory = authenticationStrategyFactory;

            _currentOptions = options.CurrentValue;
            _lifetimeScope = lifetimeScope;

            _optionsChanged = options.OnChange(OnOptionsChanged);
            // These self-subscriptions keep AuthenticationState in step with the strategy's
            // events, which reach them through OnStrategyUserLogged and OnStrategyUserLogout with
            // the strategy as sender.
            UserLogged += OnUserLogged;
            UserLogout += OnUserLogout;
        }

        private void OnUserLogout(object? sender, EventArgs e)
        {
            AuthenticationState = AuthenticationServiceState.LoggedOut;
            StateChanged?.Invoke(this, AuthenticationState);
        }

        private void OnUserLogged(object? sender, UserSession e)
        {
            AuthenticationState = AuthenticationServiceState.LoggedIn;
            StateChanged?.Invoke(this, AuthenticationState);
        }

        private void OnStrategyUserLogged(object? sender, UserSession e) => UserLogged?.Invoke(sender, e);

        private void OnStrategyUserLogout(object? sender, EventArgs e) => UserLogout?.Invoke(sender, e);

        /// <summary>
        /// Declared async void because the options-monitor callback returns nothing, so the monitor
        /// cannot await the logout.
        /// </summary>
        private async void OnOptionsChanged(GeneralOptions options, string? _)
        {
            // Only a ClientMode change matters; other option edits keep the current strategy and
            // session.
            if (_currentOptions.ClientMode == options.ClientMode)
            {
                return;
            }

            // Recorded even when no strategy exists yet, so the next comparison is made against
            // the new mode.
            _currentOptions = options;

            if (_strategy is null)
            {
                return;
            }

            // Logs out through the old strategy before unhooking it, so its UserLogout still flows
            // through these handlers and sets LoggedOut.
            await LogoutAsync();

            _strategy.UserLogged -= OnStrategyUserLogged;
            _strategy.UserLogout -= OnStrategyUserLogout;
            _strategy = null;

            _logger.LogInformation("Client mode changed. | ClientMode={ClientMode}", options.ClientMode);
            ReinitializationNeeded?.Invoke(this, EventArgs.Empty);
        }

        public Task OnInitializingAsync()
        {
            // This scope is disposed right after Create returns; the strategy itself lives in the
            // scope that the factory opens and keeps.
            using (_lifetimeScope.BeginLifetimeScope())
            {
                _strategy = _authenticationStrategyFactory.Create();
                _strategy.UserLogged += OnStrategyUserLogged;
                _strategy.UserLogout += OnStrategyUserLogout;
            }

            return _strategy.OnInitializingAsync();
        }

        public Task OnConnectingAsync()
        {
            // The null-forgiving calls throw NullReferenceException if OnInitializingAsync has not
            // run, or if a client mode change has just cleared the strategy.
            return _strategy!.OnConnectingAsync();
        }

        public Task LoginAsync(LoginInfo loginInfo, CancellationToken ct = default)
        {
            return _strategy!.LoginAsync(loginInfo, ct);
        }

        public Task LoginWithAuthorizationCodeAsync(AuthorizationCodeParams authorizationCodeParams, CancellationToken ct = default)
        {
            return _strategy!.LoginWithAuthorizationCodeAsync(authorizationCodeParams, ct);
        }

        public Task LogoutAsync()
        {
            return _strategy!.LogoutAsync();
        }

        /// <summary>
        /// Releases the options-change registration on the first call; later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    _optionsChanged?.Dispose();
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
