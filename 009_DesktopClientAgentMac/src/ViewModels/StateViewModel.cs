/*
 * Mac wrapper over the shared state view model that exposes connection, login, account balance,
 * personalization and running operation state to bindings. Almost every property, and the
 * AccountsUpdated and WindowActivationRequested events, go straight to BaseModel. The class adds a
 * details box visibility derived from five of those flags, a combined name string, and its own
 * CustomLinkChanged event raised from property change notices. Login, logout and the connection
 * error action run their base commands only when those commands can execute, and window activation
 * changes are handed to the base model.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Mac.Collections;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using DesktopClient.Agent.Mac.Windows.StateView.RunningOperations;
using Foundation;

namespace DesktopClient.Agent.Mac.ViewModels
{
    [Register]
    internal class StateViewModel : ViewModel<Library.ViewModels.StateViewModel>
    {
        /// <summary>
        /// The only event owned by this class rather than forwarded; OnPropertyChanged raises it
        /// with empty arguments when CustomLink changes.
        /// </summary>
        public event EventHandler CustomLinkChanged;

        /// <summary>
        /// Handlers are attached directly to the base model's event, and so are those of
        /// WindowActivationRequested below.
        /// </summary>
        public event EventHandler AccountsUpdated
        {
            add => BaseModel.AccountsUpdated += value;
            remove => BaseModel.AccountsUpdated -= value;
        }

        public event EventHandler WindowActivationRequested
        {
            add => BaseModel.WindowActivationRequested += value;
            remove => BaseModel.WindowActivationRequested -= value;
        }

        public StateViewModel(Library.ViewModels.StateViewModel stateViewModel, LocalizationsStateViewModel localizations) : base(stateViewModel)
        {
            Localizations = localizations;
            // The five names are exactly the terms that IsDetailsBoxVisible ORs together; keep the
            // two lists in step when changing either.
            RegisterPropertyDependency(nameof(IsDetailsBoxVisible), nameof(IsConnectingToServer), nameof(AreServiceStartingDetailsVisible), nameof(IsLoginVisible), nameof(IsLoggedIn), nameof(AreConnectionErrorDetailsVisible));
        }

        [ExportExtended("ConnectionErrorDetails")]
        public string ConnectionErrorDetails => BaseModel.ConnectionErrorDetails;
        
        [ExportExtended("AreConnectionErrorDetailsVisible")]
        public bool AreConnectionErrorDetailsVisible => BaseModel.AreConnectionErrorDetailsVisible;
        
        [ExportExtended("ConnectionErrorActionTitle")]
        public string ConnectionErrorActionTitle => BaseModel.ConnectionErrorActionTitle;

        [ExportExtended("IsConnectingToServer")]
        public bool IsConnectingToServer => BaseModel.IsConnectingToServer;

        [ExportExtended("IsConnected")]
        public bool IsConnected => BaseModel.IsConnected;

        [ExportExtended("Disconnected")]
        public bool Disconnected => BaseModel.Disconnected;

        [ExportExtended("IsLoggedIn")]
        public bool IsLoggedIn => BaseModel.IsLoggedIn;

        [ExportExtended("IsLoginVisible")]
        public bool IsLoginVisible => BaseModel.IsLoginVisible;

        [ExportExtended("IsLogoutVisible")]
        public bool IsLogoutVisible => BaseModel.IsLogoutVisible;

        [ExportExtended("IsLogoutEnabled")]
        public bool IsLogoutEnabled => BaseModel.IsLogoutEnabled;

        [ExportExtended("UpdatingAccountsBalances")]
        public bool UpdatingAccountsBalances => BaseModel.UpdatingAccountsBalances;

        [ExportExtended("AreQuotasAccountsVisible")]
        public bool AreQuotasAccountsVisible => BaseModel.AreQuotasAccountsVisible;
        
        [ExportExtended("AreCreditAccountsVisible")]
        public bool AreCreditAccountsVisible => BaseModel.AreCreditAccountsVisible;

        [ExportExtended("IsPersonalizationSectionVisible")]
        public bool IsPersonalizationSectionVisible => BaseModel.IsPersonalizationSectionVisible;

        [ExportExtended("IsCustomLinkVisible")]
        public bool IsCustomLinkVisible => BaseModel.IsCustomLinkVisible;

        [ExportExtended("IsCustomLogoVisible")]
        public bool IsCustomLogoVisible => BaseModel.IsCustomLogoVisible;

        [ExportExtended("CustomLogo")]
        public string CustomLogo => BaseModel.CustomLogo;

        [ExportExtended("AppName")]
        public string AppName => BaseModel.AppName;

        [ExportExtended("UserName")]
        public string UserName => BaseModel.UserName;

        /// <summary>
        /// The plain full name, without the user name. For example, "Ann Lee" and "alee" give
        /// "Ann Lee".
        /// </summary>
        [ExportExtended("FullName")]
        public string FullName => BaseModel.FullName;

        /// <summary>
        /// Joins the two names, e.g. "Ann Lee" and "alee" give "Ann Lee (alee)"; a null full name
        /// reads as empty and gives " (alee)".
        /// </summary>
        [ExportExtended("FullNameWithUserName")]
        public string FullNameWithUserName => BaseModel.FullName + " (" + BaseModel.UserName + ")";

        [ExportExtended("IsConnectionSectionVisible")]
        public bool IsConnectionSectionVisible => BaseModel.IsConnectionSectionVisible;

        [ExportExtended("AreServiceStartingDetailsVisible")]
        public bool AreServiceStartingDetailsVisible => BaseModel.AreServiceStartingDetailsVisible;

        [ExportExtended("ServiceStartingDetails")]
        public string ServiceStartingDetails => BaseModel.ServiceStartingDetails;

        [ExportExtended("HasAccounts")]
        public bool HasAccounts => BaseModel.HasAccounts;

        [ExportExtended("Localizations")]
        public LocalizationsStateViewModel Localizations { get; }

        /// <summary>
        /// True if any of the five flags is true, false only when all five are false.
        /// </summary>
        [ExportExtended("IsDetailsBoxVisible")]
        public bool IsDetailsBoxVisible => IsConnectingToServer || AreServiceStartingDetailsVisible || IsLoginVisible || IsLoggedIn || AreConnectionErrorDetailsVisible;

        [ExportExtended("AnyRunningOperation")]
        public bool AnyRunningOperation => BaseModel.AnyRunningOperation;

        public ObservableCollection<BalanceViewModel> CreditBalances => BaseModel.CreditBalances;
        public ObservableCollection<BalanceViewModel> QuotaBalances => BaseModel.QuotaBalances;
        public CustomLink CustomLink => BaseModel.CustomLink;

        /// <summary>
        /// Each read wraps the base collection anew and converts every item with
        /// OperationViewModel.Create, so repeated reads give different wrapper objects.
        /// </summary>
        public Collections.ObservableCollection<RunningOperationViewModel, OperationViewModel> RunningOperations
            => new (BaseModel.RunningOperations, OperationViewModel.Create);

        #region ExportExtended

        [ExportExtended("Login")]
        public void Login()
        {
            // Nothing happens when the login command cannot execute; the same guard applies to
            // Logout and ConnectionErrorAction.
            if (BaseModel.LoginCommand.CanExecute(false))
            {
                BaseModel.LoginCommand.Execute(null);
            }
        }

        [ExportExtended("Logout")]
        public void Logout()
        {
            if (BaseModel.LogoutCommand.CanExecute(false))
            {
                BaseModel.LogoutCommand.Execute(null);
            }
        }

        [ExportExtended("ConnectionErrorAction")]
        public void ConnectionErrorAction()
        {
            if (BaseModel.ConnectionErrorActionCommand.CanExecute(false))
            {
                // Unlike Login and Logout, this passes false to Execute as well as to CanExecute.
                BaseModel.ConnectionErrorActionCommand.Execute(false);
            }
        }

        #endregion ExportExtended
        
        #region Native Events Requests

        /// <summary>
        /// Returns the base model's task so the native window code can await activation handling;
        /// deactivation returns nothing to await.
        /// </summary>
        public Task WindowActivated() => BaseModel.WindowActivated();

        public void WindowDeactivated() => BaseModel.WindowDeactivated();

        #endregion Native Events Requests

        protected override void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(sender, e);
            switch (e.PropertyName)
            {
                case nameof(CustomLink):
                    // Raised after the base notice and only for the CustomLink property; with no
                    // subscribers the null-conditional call does nothing.
                    CustomLinkChanged?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }
    }
}
