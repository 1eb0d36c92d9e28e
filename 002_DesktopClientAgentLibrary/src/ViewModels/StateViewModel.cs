/*
 * Backs the state window, exposing connection, service startup, pre-connection errors, login,
 * account balances and personalization as bindable properties. Most of these properties are
 * computed on each read from the injected services. The constructor subscribes to events from
 * those services and from the running operations collection, and most handlers move their work
 * onto the UI thread before raising change notifications. Balance refresh follows the window:
 * WindowActivated makes a fresh cancellation token, ensures the connection and refreshes,
 * WindowDeactivated cancels, and RefreshBalances lets concurrent callers share one in-flight task.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Options;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Exceptions;
using DesktopClient.Shared.Models.IpcEvents;
using Microsoft.Extensions.Logging;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.ViewModels
{
    /// <summary>
    /// Setters pass SetValue the names of the computed properties whose getters read the changed
    /// field. For example, UpdatingAccountsBalances also names IsLogoutEnabled and both balance
    /// visibility flags.
    /// </summary>
    public class StateViewModel : NotifyPropertyModel
    {
        /// <summary>
        /// Cleared and refilled on the UI thread by RefreshBalancesCoreAsync, and emptied when the
        /// session changes while the window is hidden or the user is no longer logged in.
        /// </summary>
        public ObservableCollection<BalanceViewModel> CreditBalances { get; set; } = new ObservableCollection<BalanceViewModel>();

        public ObservableCollection<BalanceViewModel> QuotaBalances { get; set; } = new ObservableCollection<BalanceViewModel>();

        private bool _updatingAccountsBalances;

        private CustomLink _customLink;

        /// <summary>
        /// The balance refresh currently in flight. It is read and replaced only under _lock, so
        /// overlapping callers get the same task.
        /// </summary>
        private Task _refreshBalancesTask;

        private string _customLogo;

        private string _connectionErrorDetails;

        private string _connectionErrorCommandTitle;

        private ICommand _connectionErrorActionCommand;

        private string _serviceStartingDetails;

        /// <summary>
        /// Its token is passed to the accounts update. WindowDeactivated cancels it, and
        /// WindowActivated replaces it with a new one.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new();

        /// <summary>
        /// Makes the session read and the check-then-start of _refreshBalancesTask one step, so two
        /// threads cannot both start a refresh.
        /// </summary>
        private readonly object _lock = new();
        private readonly ILogger _logger;
        private readonly ConnectionService _connectionService;
        private readonly UserSessionManager _userSessionManager;
        private readonly ServerConfigService _serverConfigService;
        private readonly AccountConvertor _accountConvertor;
        private readonly ConnectionUserErrorProvider _connectionUserErrorProvider;
        private readonly ITranslationProvider _translationProvider;
        private readonly OperationsFactory _operationsFactory;
        private readonly IUiThreadProvider _uiThreadProvider;
        private readonly ServiceClientStateProvider _platformStateProvider;

        /// <summary>
        /// Replaced on every session state change, with an empty User when there is no session.
        /// </summary>
        private User _user;

        /// <summary>
        /// Set by WindowActivated and WindowDeactivated. A login only triggers a balance refresh
        /// while this is true.
        /// </summary>
        private bool _windowVisible;

        /// <summary>
        /// Each read builds a new command whose CanExecute evaluates IsLoginVisible at call time.
        /// </summary>
        public ICommand LoginCommand => new AsyncRelayCommand(LoginAsync, () => IsLoginVisible);

        public ICommand LogoutCommand => new AsyncRelayCommand(LogoutAsync, () => IsLogoutEnabled);

        public event EventHandler AccountsUpdated;

        public event EventHandler LinkUpdated;

        public event EventHandler WindowActivationRequested;

        public bool UpdatingAccountsBalances
        {
            get => _updatingAccountsBalances;
            set => SetValue(ref _updatingAccountsBalances, value,
                nameof(UpdatingAccountsBalances), nameof(IsLogoutEnabled), nameof(AreQuotasAccountsVisible),
                nameof(AreCreditAccountsVisible));
        }

        public CustomLink CustomLink
        {
            get => _customLink;
            set => this.SetValue(ref _customLink, value, nameof(CustomLink), nameof(IsCustomLinkVisible));
        }

        /// <summary>
        /// Computed properties such as this one read service state directly. A binding sees a
        /// change only when a notification naming the property is raised.
        /// </summary>
        public bool IsConnectingToServer => _connectionService.ConnectionState == ConnectionState.Connecting;

        public bool IsConnected => _connectionService.Connected;

        public bool IsConnectingOrServiceIsStarting => IsConnectingToServer || AreServiceStartingDetailsVisible;

        public bool IsConnectionSectionVisible => IsConnectingOrServiceIsStarting || AreConnectionErrorDetailsVisible;

        public bool Disconnected => !_connectionService.Connected && !IsConnectingToServer;

        public bool IsLoginInfoVisible => _connectionService.Connected;

        public bool UserHasManageSettingsRights =>
            _userSessionManager.IsLoggedIn &&
            _userSessionManager.UserSession.User.HasManageSettingsRights;

        public bool IsLoggedIn => _userSessionManager.IsLoggedIn;

        /// <summary>
        /// All four conditions must hold. A pending pre-connection error, or any running operation
        /// such as an ongoing login, hides the login entry.
        /// </summary>
        public bool IsLoginVisible =>
            _userSessionManager.IsLoggedOut
            && _connectionService.Connected
            && string.IsNullOrEmpty(ConnectionErrorDetails)
            && RunningOperations.Count == 0;

        /// <summary>
        /// A logged-in state with a null session still yields true, because null is not equal to
        /// true. Only a session with LoggedByIwa set hides logout.
        /// </summary>
        public bool IsLogoutVisible
        {
            get
            {
                if (_userSessionManager.IsLoggedIn)
                {
                    return _userSessionManager.UserSession?.LoggedByIwa != true;
                }

                return false;
            }
        }

        /// <summary>
        /// Logout is disabled while balances refresh, unless the connection is currently being
        /// re-established.
        /// </summary>
        public bool IsLogoutEnabled => !UpdatingAccountsBalances || IsConnectingToServer;

        /// <summary>
        /// Quota balances are hidden during a refresh even when the list still holds earlier items.
        /// </summary>
        public bool AreQuotasAccountsVisible => _connectionService.Connected && QuotaBalances.Count > 0 && !UpdatingAccountsBalances;

        public bool AreCreditAccountsVisible => _connectionService.Connected && CreditBalances.Count > 0 && !UpdatingAccountsBalances;

        public bool IsCustomLinkVisible => this.CustomLink != null;

        public bool IsCustomLogoVisible => !string.IsNullOrEmpty(CustomLogo);

        public bool IsPersonalizationSectionVisible => IsCustomLinkVisible || IsCustomLogoVisible;

        public string CustomLogo
        {
            get => _customLogo;
            set => SetValue(ref _customLogo, value, nameof(CustomLogo), nameof(IsCustomLogoVisible), nameof(IsPersonalizationSectionVisible));
        }

        /// <summary>
        /// Empty when logged out, so a stale cached user is never shown.
        /// </summary>
        public string FullName => IsLoggedIn && _user is not null ? _user.Fullname : string.Empty;

        public string UserName => IsLoggedIn && _user is not null ? _user.Username : string.Empty;

        public string ConnectionErrorDetails
        {
            get => _connectionErrorDetails;
            // An empty string means no error, which hides the error details and can show the login
            // entry again.
            private set => SetValue(ref _connectionErrorDetails, value, nameof(ConnectionErrorDetails), nameof(AreConnectionErrorDetailsVisible), nameof(IsConnectionSectionVisible));
        }

        public string ConnectionErrorActionTitle
        {
            get => _connectionErrorCommandTitle;
            private set => SetValue(ref _connectionErrorCommandTitle, value, nameof(ConnectionErrorActionTitle), nameof(IsConnectionSectionVisible));
        }

        public ICommand ConnectionErrorActionCommand
        {
            get => _connectionErrorActionCommand;
            set => SetValue(ref _connectionErrorActionCommand, value);
        }

        public bool AreConnectionErrorDetailsVisible => !string.IsNullOrEmpty(ConnectionErrorDetails);

        public string ServiceStartingDetails
        {
            get => _serviceStartingDetails;
            private set => SetValue(ref _serviceStartingDetails, value, nameof(IsConnectingOrServiceIsStarting), nameof(ServiceStartingDetails), nameof(IsConnectionSectionVisible));
        }

        /// <summary>
        /// Needs both startup text and a starting service. Text left over after startup has ended
        /// stays hidden.
        /// </summary>
        public bool AreServiceStartingDetailsVisible => !string.IsNullOrEmpty(ServiceStartingDetails) && _platformStateProvider.IsStarting;

        public bool HasAccounts => CreditBalances.Count != 0 || QuotaBalances.Count != 0;

        /// <summary>
        /// The monitor's own collection instance. It is shared, not copied, so additions made
        /// elsewhere appear here.
        /// </summary>
        public ObservableCollection<RunningOperationViewModel> RunningOperations { get; }

        public bool AnyRunningOperation => RunningOperations.Any();

        public virtual string ImagePath { get; }

        public string AppName { get; set; }

        public StateViewModel(
            ILogger<StateViewModel> logger,
            ConnectionService connectionService,
            UserSessionManager userSessionManager,
            ServerConfigService serverConfigService,
            AccountConvertor accountConvertor,
            IOptions<AppOptions> appOptions,
            LogoProvider logoProvider,
            ConnectionUserErrorProvider connectionUserErrorProvider,
            PreConnectionValidationService preConnectionValidationService,
            RunningOperationsMonitor runningOperationsMonitor,
            ServiceClientStateProvider platformStateProvider,
            ITranslationProvider translationProvider,
            OperationsFactory operationsFactory,
            IUiThreadProvider uiThreadProvider)
        {
            _logger = logger;
            _connectionService = connectionService;
            _userSessionManager = userSessionManager;
            _serverConfigService = serverConfigService;
            _accountConvertor = accountConvertor;
            // Assigned to the field, not the property, so no notification is raised during
            // construction. Later logo changes arrive through LogoChanged.
            _customLogo = logoProvider.GetLogo();
            _connectionUserErrorProvider = connectionUserErrorProvider;
            _translationProvider = translationProvider;
            _operationsFactory = operationsFactory;
            _uiThreadProvider = uiThreadProvider;

            AppName = appOptions.Value.BrandedAppName;

            _connectionService.StateChanged += OnConnectionServiceChanged;
            _userSessionManager.StateChanged += OnUserSessionStateChanged;
            _serverConfigService.ServerConfigChanged += OnServerConfigChanged;
            logoProvider.LogoChanged += OnLogoChanged;
            preConnectionValidationService.ValidationStateChanged += OnPreCheckStateChanged;

            // Must be assigned before UpdateServiceStartingDetails runs below, because that method
            // reads PlatformState from this field.
            _platformStateProvider = platformStateProvider;
            _platformStateProvider.ServiceClientStateChanged += OnServiceStateChanged;

            RunningOperations = runningOperationsMonitor.RunningOperations;
            RunningOperations.CollectionChanged += OnRunningOperationsCollectionChanged;

            // Computes the initial startup text, so the current service state shows before any
            // change event arrives.
            UpdateServiceStartingDetails();
        }

        /// <summary>
        /// Only Add and Remove adjust the per-operation subscriptions. Every change then notifies
        /// AnyRunningOperation and IsLoginVisible, whose values depend on the count.
        /// </summary>
        private void OnRunningOperationsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
            {
                foreach (RunningOperationViewModel item in e.NewItems)
                {
                    item.StateWindowActivationRequested += OnStateWindowActivationRequested;
                }
            }

            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
            {
                foreach (RunningOperationViewModel item in e.OldItems)
                {
                    item.StateWindowActivationRequested -= OnStateWindowActivationRequested;
                }
            }

            OnPropertyChangingChanged(nameof(AnyRunningOperation), nameof(IsLoginVisible));
        }

        /// <summary>
        /// Forwards any running operation's activation request to the view, keeping the operation
        /// as sender.
        /// </summary>
        private void OnStateWindowActivationRequested(object sender, EventArgs e) =>
            WindowActivationRequested?.Invoke(sender, e);

        /// <summary>
        /// Runs on the UI thread because it touches the balance collections. Balances load only for
        /// a login while the window is shown; any other state clears them, and all properties are
        /// then re-notified.
        /// </summary>
        private async void OnUserSessionStateChanged(object sender, UserSessionStateChangedEventArgs e)
        {
            await _uiThreadProvider.InvokeAsync(async () =>
            {
                _user = _userSessionManager.UserSession?.User ?? new User();
                if (e.State == UserSessionState.LoggedIn && _windowVisible)
                {
                    await RefreshBalances();
                }
                else
                {
                    QuotaBalances.Clear();
                    CreditBalances.Clear();
                }
                OnStateChanged(sender, EventArgs.Empty);
            });
        }

        /// <summary>
        /// The notifications are raised explicitly because AreServiceStartingDetailsVisible also
        /// depends on IsStarting, which the ServiceStartingDetails setter does not announce.
        /// </summary>
        private async void OnServiceStateChanged(object sender, HostedServiceState e)
        {
            await _uiThreadProvider.InvokeAsync(() =>
            {
                UpdateServiceStartingDetails();
                OnPropertyChanged(nameof(AreServiceStartingDetailsVisible));
                OnPropertyChanged(nameof(AreConnectionErrorDetailsVisible));
            });
        }

        /// <summary>
        /// Only the three startup states map to text. Any other state yields an empty string, which
        /// hides the startup details.
        /// </summary>
        private void UpdateServiceStartingDetails()
        {
            switch (_platformStateProvider.PlatformState)
            {
                case HostedServiceState.DetectingServerType:
                    ServiceStartingDetails = _translationProvider.GetTranslation("Service.State.DetectingServerType");
                    break;
                case HostedServiceState.WaitingForConfiguration:
                    ServiceStartingDetails = _translationProvider.GetTranslation("Service.State.WaitingForConfiguration");
                    break;
                case HostedServiceState.Starting:
                    ServiceStartingDetails = _translationProvider.GetTranslation("Service.State.Starting");
                    break;
                default:
                    ServiceStartingDetails = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// A null TranslatedError becomes empty, which clears the error. Without a check action,
        /// the title and command are reset, so no stale button remains.
        /// </summary>
        private async void OnPreCheckStateChanged(object sender, ValidationStateChangedEventArgs e)
        {
            await _uiThreadProvider.InvokeAsync(() =>
            {
                ConnectionErrorDetails = e.ValidationInfo.TranslatedError ?? string.Empty;

                if (e.ValidationInfo.CheckAction != null)
                {
                    ConnectionErrorActionTitle = e.ValidationInfo.CheckAction.TranslatedTitle;
                    ConnectionErrorActionCommand = new RelayCommand(e.ValidationInfo.CheckAction.Action);
                }
                else
                {
                    ConnectionErrorActionTitle = string.Empty;
                    ConnectionErrorActionCommand = null;
                }
            });
        }

        private async void OnLogoChanged(object sender, LogoChangedEventArgs logo)
        {
            await _uiThreadProvider.InvokeAsync(() =>
            {
                CustomLogo = logo.Source;
            });
        }

        /// <summary>
        /// The link refresh runs on the thread pool without being awaited, so this handler returns
        /// at once and notifies all properties.
        /// </summary>
        private void OnConnectionServiceChanged(object sender, ConnectionState state)
        {
            if (state == ConnectionState.Connected)
            {
                Task.Run(RefreshCustomLinkAsync).ConfigureAwait(false);
            }
            OnStateChanged(sender, EventArgs.Empty);
        }

        /// <summary>
        /// Marshals the full property refresh to the UI thread, because the events can arrive from
        /// other threads.
        /// </summary>
        private async void OnStateChanged(object sender, EventArgs e)
        {
            await _uiThreadProvider.InvokeAsync(OnAllPropertyChangingChanged);
        }

        /// <summary>
        /// Config changes without personalization changes leave the link untouched.
        /// </summary>
        private async void OnServerConfigChanged(object sender, ServerConfigChanged e)
        {
            if (e.PersonalizationChanged)
            {
                await UpdateCustomLinkAsync(e.ServerConfig);
            }
        }

        protected Task RefreshCustomLinkAsync()
        {
            return UpdateCustomLinkAsync(_serverConfigService.ServerConfig);
        }

        /// <summary>
        /// Builds a link only when both the title and the link are non-empty, and a link without a
        /// scheme gets UriBuilder's default http scheme. If parsing throws, the error is logged and
        /// the previous CustomLink is kept. LinkUpdated is raised in every case, including after a
        /// parse failure.
        /// </summary>
        private async Task UpdateCustomLinkAsync(ServerConfig serverConfig)
        {
            // A missing DesktopClient section makes Title null, so the link is cleared.
            if (!string.IsNullOrEmpty(serverConfig.DesktopClient?.Title)
                && !string.IsNullOrEmpty(serverConfig.DesktopClient.Link))
            {
                try
                {
                    await _uiThreadProvider.InvokeAsync(() =>
                    {
                        CustomLink = new CustomLink
                        {
                            Title = serverConfig.DesktopClient.Title,
                            Uri = new UriBuilder(serverConfig.DesktopClient.Link).Uri,
                        };
                    });
                }
                catch (Exception e)
                {
                    _logger.LogError("Link couldn't be parsed. | Link={Link} | Error={Message}", serverConfig.DesktopClient.Link,
                        e.Message);
                }
            }
            else
            {
                await _uiThreadProvider.InvokeAsync(() =>
                {
                    CustomLink = null;
                });
            }

            LinkUpdated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// With no session, this returns a completed task. While a refresh runs, it returns that
        /// same task, so a second call waits for the first instead of starting another. Otherwise
        /// it raises the updating flag on the caller's thread and starts the core work on the
        /// thread pool.
        /// </summary>
        public Task RefreshBalances()
        {
            UserSession userSession;

            lock (_lock)
            {
                userSession = _userSessionManager.UserSession;

                if (userSession == null)
                {
                    return Task.CompletedTask;
                }

                if (_refreshBalancesTask != null && !_refreshBalancesTask.IsCompleted)
                {
                    return _refreshBalancesTask;
                }

                UpdatingAccountsBalances = true;
                _refreshBalancesTask =
                    Task.Run(() => RefreshBalancesCoreAsync(userSession));
            }

            return _refreshBalancesTask;
        }

        /// <summary>
        /// Updates the repository with the token current at call time, then rebuilds both lists on
        /// the UI thread. Cancellation and other errors are only logged. The final block runs after
        /// success, cancellation or failure alike, clearing the flag, re-notifying all properties
        /// and raising AccountsUpdated.
        /// </summary>
        private async Task RefreshBalancesCoreAsync(UserSession userSession)
        {
            try
            {
                await userSession.AccountsRepository.UpdateAsync(_cancellationTokenSource.Token);

                await _uiThreadProvider.InvokeAsync(() =>
                {
                    // The session captured at the start is compared by reference. A logout or new
                    // login during the update makes the fetched balances stale, so they are
                    // dropped.
                    if (_userSessionManager.UserSession != userSession)
                    {
                        _logger.LogDebug("User session has changed during balance refresh. Aborting balance update.");
                        return;
                    }

                    var balances = userSession.AccountsRepository.Balances;

                    QuotaBalances.Clear();
                    CreditBalances.Clear();

                    // Each filter is applied separately, so a balance with both quota and credit
                    // accounts appears in both lists. SelectMany allows one balance to produce
                    // several view models.
                    balances
                        .Where(x => x.Accounts.Exists(y => y.IsQuota)).SelectMany(_accountConvertor.ConvertBalance)
                        .ForEach(QuotaBalances.Add);

                    balances
                        .Where(x => x.Accounts.Exists(y => y.IsCredit)).SelectMany(_accountConvertor.ConvertBalance)
                        .ForEach(CreditBalances.Add);
                });
            }
            catch (OperationCanceledException)
            {
                _logger.LogDebug("User account refresh was canceled.");
            }
            catch (Exception e)
            {
                _logger.LogError("An unexpected error occurred during user account refresh. | Error={Message}", e.Message);
            }

            await _uiThreadProvider.InvokeAsync(() =>
            {
                UpdatingAccountsBalances = false;
                OnAllPropertyChangingChanged();
                AccountsUpdated?.Invoke(this, EventArgs.Empty);
            });
        }

        /// <summary>
        /// The source stays cancelled until the next activation replaces it, so no refresh can run
        /// on the old token.
        /// </summary>
        public void WindowDeactivated()
        {
            _windowVisible = false;
            _cancellationTokenSource.Cancel();
        }

        /// <summary>
        /// A new source is needed because a cancelled one cannot be reset. Connection and refresh
        /// errors go to the error provider instead of the caller.
        /// </summary>
        public async Task WindowActivated()
        {
            _windowVisible = true;

            _cancellationTokenSource.Dispose();
            _cancellationTokenSource = new CancellationTokenSource();

            try
            {
                await _connectionService.EnsureConnectedStateAsync();

                if (_userSessionManager.IsLoggedIn)
                {
                    await RefreshBalances();
                }
            }
            catch (Exception e)
            {
                _connectionUserErrorProvider.ProcessException(e);
            }
        }

        /// <summary>
        /// The operation is created per call and disposed afterward. CancellationToken.None keeps a
        /// window deactivation from cancelling the login.
        /// </summary>
        private async Task LoginAsync()
        {
            using var operation = _operationsFactory.CreateLoginUserOperation();
            await operation.RunAsync(CancellationToken.None);
        }

        private Task LogoutAsync() => _userSessionManager.LogoutAsync();
    }
}
