/*
 * Drives the user session in private client mode. Initialization registers the reauthentication
 * handler, then tries to restore a session: a silent login first, then the stored profile with a
 * server check of the saved token. An interactive login is requested only on the very first run.
 * The private profile records who logged in and by which method, and it is cleared when a restore
 * fails, when the used login method stops being allowed, or on logout. Options changes revalidate
 * the stored method, and fire-and-forget work is tracked so DisposeAsync can cancel it and wait
 * for it.
 */
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Shared.Events;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using Sellerex.Options;

namespace DesktopClient.Agent.Library.SessionManagment.Private
{
    internal sealed class PrivateClientModeStrategy : ManagerStrategy, IAsyncDisposable
    {
        private readonly IPrivateProfileStorage _privateProfileStorage;
        private readonly UserSesssionFactory _userSessionFactory;
        private readonly OperationsFactory _operationsFactory;
        private readonly ISilentAuthenticationProviders _silentAuthenticationProviders;
        /// <summary>
        /// Tasks started by AddTaskToTrack. Every access locks the list itself, because
        /// continuations remove entries from thread-pool threads while DisposeAsync copies it.
        /// </summary>
        private readonly List<Task> _runningTasks = [];
        /// <summary>
        /// Cancelled in DisposeAsync. Its token reaches the login operation and the user refreshes,
        /// so disposal stops them.
        /// </summary>
        private readonly CancellationTokenSource _disposeCts = new();

        private IDisposable? _optionsChangedSubscription;

        public PrivateClientModeStrategy(
            ILogger<PrivateClientModeStrategy> logger,
            ITokenManager<RestClientApiV3PrintServer> tokenManager,
            RestClientApiV3PrintServer restClientApiV3PrintServer,
            OptionsMonitorExtended<AuthenticationOptions> authenticationOptions,
            IPrivateProfileStorage privateProfileStorage,
            OperationsFactory operationsFactory,
            ISilentAuthenticationProviders silentAuthenticationProviders,
            UserSesssionFactory userSessionFactory,
            IEventBus eventBus)
            : base(logger, tokenManager, restClientApiV3PrintServer, authenticationOptions)
        {
            _userSessionFactory = userSessionFactory;
            _operationsFactory = operationsFactory;
            _silentAuthenticationProviders = silentAuthenticationProviders;
            _privateProfileStorage = privateProfileStorage;
        }

        public override async Task OnInitializingAsync()
        {
            // Registered before the restore below, so any reauthentication requested while
            // restoring already reaches ReauthenticationProcessAsync.
            await TokenManager.SetReauthenticationHandlerAsync(ReauthenticationProcessAsync);
            await InitializeUserSessionAsync();

            // Subscribed only after the restore; the restore itself validates against
            // AuthenticationOptions.CurrentValue.
            _optionsChangedSubscription = AuthenticationOptions.OnChange(OnOptionsChanged);
        }

        private async Task InitializeUserSessionAsync()
        {
            Logger.LogInformation("Initializing user session in private client mode.");

            // The prompt runs only when the restore fails and the profile has never recorded a
            // prompt. The flag is persisted before the login starts, so later starts never ask
            // again, even if this login is cancelled or fails.
            if (!await TryToRestoreLoggedUserAsync() && !_privateProfileStorage.UserAlreadyAskedForLogin())
            {
                // Ask to log in only when application is run for the very first time.
                Logger.LogDebug("Very first time of the application start. Requesting a user to log in...");

                _privateProfileStorage.SetUserAlreadyAskedForLogin();
                // Not awaited, so initialization finishes while the user is still in the browser
                // login.
                AddTaskToTrack(ExecuteLoginUserOperationAsync(), nameof(ExecuteLoginUserOperationAsync));
            }
        }

        private async Task<bool> ExecuteLoginUserOperationAsync()
        {
            using LoginUserOperation operation = _operationsFactory.CreateLoginUserOperation(RequestOptions.WithSystemBrowserTimeout);
            return await operation.RunAsync(_disposeCts.Token);
        }

        public override async Task OnReconnectingAsync()
        {
            // After disposal has begun, reconnecting does nothing.
            if (_disposeCts.IsCancellationRequested)
            {
                return;
            }

            UserSession? userSession = UserSession;
            // Without a session, reconnecting only attempts a silent login, and its false result
            // is ignored.
            if (userSession is null)
            {
                await TryToLogSilentlyAsync();
                return;
            }

            // With a session, reconnecting only refreshes the user object from the server.
            await ExecuteAsync(async () =>
            {
                await userSession.RefreshUserAsync(_disposeCts.Token);
                return true;
            }).ConfigureAwait(false);
        }

        public override async Task LogoutAsync()
        {
            // Clear the private profile when user session is ended.
            _privateProfileStorage.ClearProfile();

            await base.LogoutAsync();
        }

        /// <summary>
        /// async void because OnChange takes a synchronous callback. Every exception is caught
        /// here, because one escaping an async void method has no caller to receive it.
        /// </summary>
        private async void OnOptionsChanged(AuthenticationOptions options)
        {
            try
            {
                // Nothing is validated when the profile stores no login method, which means no
                // user is recorded.
                if (_privateProfileStorage.GetLoginMethod() is { } usedLoginMethod)
                    await ValidateUserLoginMethodAsync(usedLoginMethod, options.LoginMethods).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Validation of the login method after an options change failed.");
            }
        }

        /// <summary>
        /// Handler given to the token manager. It returns the new user token, flagged false for
        /// silent and true for interactive reauthentication, or null when both fail.
        /// </summary>
        private async Task<ReauthenticationResult?> ReauthenticationProcessAsync()
        {
            Logger.LogWarning("A user refresh token got invalidated. Starting reauthentication process...");
            ReauthenticationResult? result = null;

            // First, try to re-authenticate silently when possible.
            if (await _silentAuthenticationProviders.TryToAuthenticateSilently() is { } authenticationResult)
            {
                result = new ReauthenticationResult(authenticationResult.UserToken, false);
            }
            else
            {
                using ReauthenticationUserOperation reauthenticationOperation = _operationsFactory.CreateReauthenticationUserOperation();
                if (await reauthenticationOperation.RunAsync(CancellationToken.None)) // Do not use CancellationToken during user interactions!
                {
                    result = new ReauthenticationResult(reauthenticationOperation.ReauthenticationResult!.UserToken, true);
                }
            }

            // Refresh of the user object.
            UserSession? userSession = UserSession;
            // With a session, a failed reauthentication logs out and a successful one refreshes
            // the user. Both run as tracked background tasks, so the token manager gets its result
            // without waiting for them.
            if (userSession is not null)
            {
                if (result is null)
                {
                    // If reauthentication has been unsuccessful, user did not type proper credentials -> log out.
                    Logger.LogWarning("The user canceled reauthentication process and will be logged out...");
                    AddTaskToTrack(LogoutAsync(), nameof(LogoutAsync));
                }
                else
                    AddTaskToTrack(userSession.RefreshUserAsync(_disposeCts.Token), nameof(userSession.RefreshUserAsync));
            }

            return result;
        }

        /// <summary>
        /// Keeps a task in _runningTasks until it ends, then logs it if it faulted or was
        /// cancelled; a successful end is not logged.
        /// </summary>
        private void AddTaskToTrack(Task task, string taskName)
        {
            lock (_runningTasks)
            {
                _runningTasks.Add(task);
            }

            // TaskScheduler.Default keeps the continuation off whatever scheduler is current for
            // the caller.
            task.ContinueWith(t =>
            {
                lock (_runningTasks)
                {
                    _runningTasks.Remove(t);
                }

                if (t.IsFaulted)
                {
                    Logger.LogError(t.Exception, "Background task '{TaskName}' failed.", taskName);
                }
                else if (t.IsCanceled)
                {
                    Logger.LogWarning("Background task '{TaskName}' was canceled.", taskName);
                }
            }, TaskScheduler.Default);
        }

        protected override async Task<UserSession> CreateUserSessionAsync(User user, LoginMethods loggedBy)
        {
            PrivateUserSession userSession = await _userSessionFactory.CreateAsync(user, loggedBy);

            // Recording the user and method lets TryToRestoreLoggedUserAsync restore this session
            // on the next start.
            _privateProfileStorage.UpdateLoggedUser(user.Username, loggedBy);

            return userSession;
        }

        private async Task<T> ExecuteAsync<T>(Func<Task<T>> function)
        {
            return await function().ConfigureAwait(false);
        }

        /// <summary>
        /// Returns true when every bit of the used method is in the allowed set. For example,
        /// allowed A|B and used A gives true, and used C gives false. When it returns false, the
        /// user's tokens or session are ended and the profile is cleared.
        /// </summary>
        private async Task<bool> ValidateUserLoginMethodAsync(LoginMethods usedLoginMethod, LoginMethods allowedLoginMethods)
        {
            // Check if allowed.
            if (allowedLoginMethods.HasFlag(usedLoginMethod))
            {
                // OK.
                return true;
            }

            // Means no user session, and the token belongs to the user.
            if (UserSession is null)
            {
                await TokenManager.InvalidateTokensAsync(TokenType.User).ConfigureAwait(false);
            }
            else
            {
                // LogoutAsync already clears the profile; the ClearProfile call below is what
                // clears it in the no-session branch.
                await LogoutAsync().ConfigureAwait(false);
            }

            _privateProfileStorage.ClearProfile();
            Logger.LogWarning("Login methods have been updated. The method used by the current user is no longer permitted, user logged out. | UsedLoginMethod={UsedLoginMethod} | AllowedLoginMethods={AllowedUsedLoginMethods}", usedLoginMethod, allowedLoginMethods);

            return false;
        }

        private async Task<bool> TryToLogSilentlyAsync()
        {
            // Returns false without logging when no silent provider yields a result; only a
            // failure of LoginAsync is logged.
            if (await _silentAuthenticationProviders.TryToAuthenticateSilently() is not { } authenticationResult)
                return false;

            try
            {
                await LoginAsync(authenticationResult);
                return true;
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Attempt to log in silently failed.");
                return false;
            }
        }

        private async Task<bool> TryToRestoreLoggedUserAsync()
        {
            User? user = null;
            // A successful silent login wins over any stored profile.
            if (await TryToLogSilentlyAsync())
            {
                return true;
            }

            if (!_privateProfileStorage.IsUserLoggedIn())
            {
                return false;
            }

            Logger.LogDebug("User profile indicates a previous login. Attempting to restore session.");
            // A value is expected here because UpdateLoggedUser sets UserLoggedIn and
            // UsedLoginMethod together, and ClearProfile resets both.
            LoginMethods usedLoginMethod = _privateProfileStorage.GetLoginMethod()!.Value;
            if (!await ValidateUserLoginMethodAsync(usedLoginMethod, AuthenticationOptions.CurrentValue.LoginMethods))
            {
                // Not allowed.
                return false;
            }

            // Reaching this branch means the silent attempt above failed. A profile created by
            // silent login therefore cannot be restored, so its user tokens are invalidated.
            if (_privateProfileStorage.LoggedWithSilentAuthentication())
            {
                Logger.LogWarning("Silent authentication was attempted but failed. Tokens will be invalidated.");
                await HandleInvalidTokensAsync();
            }
            else
            {
                // Try to get the user object to verify, if the used token is up to date.
                user = await ExecuteAsync(() => RestClientApiV3PrintServer.GetLoggedUser()).ConfigureAwait(false);
                if (user is not null)
                {
                    // The session is rebuilt with the stored login method, not a newly chosen one.
                    await LoginUserAsync(user, usedLoginMethod).ConfigureAwait(false);
                    return true;
                }
            }

            // Tokens get invalidated, or logging user failed. Previously saved credentials invalid, reset the current profile.
            Logger.LogDebug("Failed to restore user session.");
            // Shared end for both the invalidated-token path and a null user from the server.
            _privateProfileStorage.ClearProfile();

            return false;
        }

        private async Task HandleInvalidTokensAsync()
        {
            Logger.LogWarning("Restoring user session with integrated silent authentication failed. User tokens invalidated.");
            await TokenManager.InvalidateTokensAsync(TokenType.User);
            _privateProfileStorage.ClearProfile();
        }

        protected override bool PersistUserToken(AuthenticationResult authResult)
        {
            // Returns false only for silent authentication, so only tokens from other methods are
            // reported for persisting.
            return authResult.AuthenticationMethod != LoginMethods.SilentAuthentication;
        }

        /// <summary>
        /// Dispose of all resources used by the PrivateClientModeStrategy instance.
        /// Cancels any background tasks and unsubscribes from option changes.
        /// Waits for all background tasks to complete before disposing.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            // First, cancel any background tasks that might be running (non-blocking)
            if (!_disposeCts.IsCancellationRequested)
            {
                // Cancels first so tracked operations holding the token stop before they are
                // waited on.
                await _disposeCts.CancelAsync();
            }

            // Stops options changes from starting new validations during disposal.
            _optionsChangedSubscription?.Dispose();

            Task[] tasksToWait;
            lock (_runningTasks)
            {
                // The copy is awaited outside the lock, because the continuations need the same
                // lock to remove finished tasks.
                tasksToWait = [.. _runningTasks]; // Make a copy of the list to wait for.
            }

            if (tasksToWait.Any())
            {
                Logger.LogDebug("Waiting for background tasks to complete during disposal. | TaskCount={TaskCount}", tasksToWait.Length);

                try
                {
                    // Wait for all tasks to complete with a timeout to avoid hanging (otherwise update process would fail.
                    await Task.WhenAll(tasksToWait).WaitAsync(TimeSpan.FromSeconds(5.0));
                }
                catch (TimeoutException)
                {
                    Logger.LogWarning("Timeout waiting for background tasks to complete during disposal.");
                }
                catch (Exception e)
                {
                    Logger.LogError(e, "Exception while waiting for background tasks during disposal.");
                }
            }

            // Disposed last, after the tasks had their chance to observe cancellation.
            _disposeCts.Dispose();
        }
    }
}
