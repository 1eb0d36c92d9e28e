/*
 * Backs the tray context menu. Its visibility and enabled flags are computed on each read from the
 * user's permissions, the server config, the provisioning options, the connection state and flags
 * for operations in progress. Changes to the server config, session, connection or options all end
 * in UpdatePropertiesAsync, which raises change notification for every property on the UI thread
 * so bindings re-read the computed values. Each command runs one action: updating printers,
 * generating a PIN, refreshing configuration, collecting logs, or showing help or About. Most
 * commands gate CanExecute on the matching flags.
 */
using CommunityToolkit.Mvvm.Input;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Agent.Library.Services.Connection;
using DesktopClient.Agent.Library.Services.Operations;
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Storage;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models.IpcEvents;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sellerex.Options;

namespace DesktopClient.Agent.Library.ViewModels;

public sealed class ContextMenuViewModel : NotifyPropertyModel, IDisposable
{
	/// <summary>
	/// Set while a ConfiguringSystemPrintersOperation is running, from its creation event until its
	/// finish event.
	/// </summary>
	private bool _configuringPrinters;
	private bool _generatingPin;
	private bool _refreshingConfiguration;
	private readonly ILogger<ContextMenuViewModel> _logger;
	private readonly UserSessionManager _userSessionManager;
	private readonly IUiThreadProvider _uiThreadProvider;
	private readonly OperationsFactory _operationsFactory;
	private readonly OptionsMonitorExtended<PrinterProvisioningOptions> _printerProvisioningMonitor;
	/// <summary>
	/// Registration returned by OnChange; disposing it in Dispose stops option-change callbacks.
	/// </summary>
	private readonly IDisposable _onOptionsChanged;
	private readonly ServerConfigService _serverConfigService;
	private readonly ConnectionService _connectionService;
	private readonly AboutProvider _aboutProvider;
	private readonly HelpUriProvider _helpUriProvider;
	private readonly LogsExporter _logsExporter;

	/// <summary>
	/// A null session gives null == true, which is false, so the admin options are hidden when no
	/// one is logged in.
	/// </summary>
	public bool AreAdminOptionsVisible => _userSessionManager.UserSession?.AllowedUserActions.HasFlags(UserActionsPermissions.RefreshClientConfiguration,
		UserActionsPermissions.UpdatePrinters) == true;

	public bool IsGeneratePinOrUpdatePrintersVisible => IsUpdatePrintersVisible || IsGeneratePinVisible;

	/// <summary>
	/// Needs both the permission and the provisioning option Enabled. CurrentValue is read on each
	/// call, so a change in options shows up after the next notification.
	/// </summary>
	public bool IsUpdatePrintersVisible => _userSessionManager.UserSession?.AllowedUserActions.HasFlag(UserActionsPermissions.UpdatePrinters) == true &&
		_printerProvisioningMonitor.CurrentValue.Enabled;

	public bool IsCaptureDriversVisible => _userSessionManager.UserSession?.AllowedUserActions.HasFlag(UserActionsPermissions.CaptureDrivers) == true;

	public bool IsGeneratePinVisible => _userSessionManager.IsLoggedIn && _serverConfigService.ServerConfig?.Users.UserCanChangePin == true;

	/// <summary>
	/// Each Enabled flag needs a live connection and no run of the same action already in progress.
	/// </summary>
	public bool IsRefreshConfigurationEnabled => _connectionService.Connected && _refreshingConfiguration == false;

	public bool IsUpdatePrintersEnabled => _connectionService.Connected && _configuringPrinters == false;

	public bool IsGeneratePinEnabled => _connectionService.Connected && _generatingPin == false;

	public bool IsHelpVisible { get; }

	public ContextMenuViewModel(
		ILogger<ContextMenuViewModel> logger,
		UserSessionManager userSessionManager,
		IUiThreadProvider uiThreadProvider,
		OperationsFactory operationsFactory,
		OptionsMonitorExtended<PrinterProvisioningOptions> printerProvisioningMonitor,
		ServerConfigService serverConfigService,
		ConnectionService connectionService,
		AboutProvider aboutProvider,
		HelpUriProvider helpUriProvider,
		LogsExporter logsExporter,
		PrinterProvisioningService printerProvisioningService)
	{
		_logger = logger;
		_userSessionManager = userSessionManager;
		_uiThreadProvider = uiThreadProvider;
		_operationsFactory = operationsFactory;
		_printerProvisioningMonitor = printerProvisioningMonitor;
		_serverConfigService = serverConfigService;
		_connectionService = connectionService;
		_aboutProvider = aboutProvider;
		_logsExporter = logsExporter;
		_printerProvisioningService = printerProvisioningService;

		_serverConfigService.ServerConfigChanged += OnServerConfigChanged;
		_userSessionManager.StateChanged += OnUserSessionStateChanged;
		_operationsFactory.OperationCreated += OnOperationCreated;
		_onOptionsChanged = _printerProvisioningMonitor.OnChange(OnPrinterProvisioningOptionsChanged);
		_connectionService.StateChanged += OnConnectionServiceStateChanged;
		_helpUriProvider = helpUriProvider;

		// Computed once here, so a help URI that appears later does not show the item.
		IsHelpVisible = _helpUriProvider.Uri != null;
	}

	/// <summary>
	/// These four handlers only refresh the bindings. ConfigureAwait(false) is harmless because
	/// UpdatePropertiesAsync switches to the UI thread itself.
	/// </summary>
	private async void OnServerConfigChanged(object sender, ServerConfigChanged e)
	{
		await UpdatePropertiesAsync().ConfigureAwait(false);
	}

	private async void OnPrinterProvisioningOptionsChanged(PrinterProvisioningOptions provisioning)
	{
		await UpdatePropertiesAsync().ConfigureAwait(false);
	}

	private async void OnUserSessionStateChanged(object sender, UserSessionStateChangedEventArgs e)
	{
		await UpdatePropertiesAsync().ConfigureAwait(false);
	}

	private async void OnConnectionServiceStateChanged(object sender, ConnectionState e)
	{
		await UpdatePropertiesAsync().ConfigureAwait(false);
	}

	private async Task UpdatePropertiesAsync()
	{
		// OnAllPropertyChangingChanged runs inside the UI-thread invoke, so the notifications
		// reach the bindings on the thread that owns them.
		await _uiThreadProvider.InvokeAsync(() =>
		{
			OnAllPropertyChangingChanged();
		});
	}

	private async void OnOperationCreated(object sender, Operation e)
	{
		// Only operations that configure system printers affect the menu. Setting the flag turns
		// IsUpdatePrintersEnabled false until the operation finishes.
		if (e is ConfiguringSystemPrintersOperation)
		{
			_configuringPrinters = true;

			// The handler removes itself when the operation finishes, so each operation is
			// subscribed only once. It is subscribed before the UI update is awaited, so an
			// operation that finishes meanwhile is not missed.
			e.OperationFinished += OnOperationFinished;
			await _uiThreadProvider.InvokeAsync(UpdatePropertiesAsync).ConfigureAwait(false);
		}
	}

	private async void OnOperationFinished(object sender, EventArgs e)
	{
		// Clears the flag and detaches from this operation before refreshing, so the update item
		// becomes enabled again.
		_configuringPrinters = false;
		((Operation)sender).OperationFinished -= OnOperationFinished;
		await _uiThreadProvider.InvokeAsync(UpdatePropertiesAsync).ConfigureAwait(false);
	}

	private readonly PrinterProvisioningService _printerProvisioningService;

	private async Task UpdatePrintersAsync()
	{
		try
		{
			// Both flags are passed as false and the call cannot be cancelled.
			await _printerProvisioningService.UpdatePrintersAsync(false, false, CancellationToken.None).ConfigureAwait(false);
		}
		catch (HttpRequestException e)
		{
			// Network errors log only their message; other exceptions are logged with their stack.
			// Neither is rethrown, so the command completes normally.
			_logger.LogError("Error while updating printers. | Error={Message}", e.Message);
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Error while updating printers. | Error={Message}", e.Message);
		}
	}

	private async Task GeneratePinAsync()
	{
		try
		{
			// The finally block clears the flag even if the operation throws. The operation is
			// disposed by using once RunAsync completes.
			_generatingPin = true;

			// UserSession is not null-checked here. CanExecute requires IsGeneratePinVisible,
			// which requires a logged-in user.
			using var operation = _operationsFactory.CreateGeneratePinOperation(_userSessionManager.UserSession.User);
			await operation.RunAsync(CancellationToken.None);
		}
		finally
		{
			_generatingPin = false;
		}
	}

	private async Task RefreshClientConfigurationAsync()
	{
		try
		{
			// Same pattern as GeneratePinAsync: the flag covers the run, and the operation is
			// disposed afterwards.
			_refreshingConfiguration = true;

			using var operation = _operationsFactory.CreateRefreshClientConfigurationOperation();
			await operation.RunAsync(CancellationToken.None);
		}
		finally
		{
			_refreshingConfiguration = false;
		}
	}

	private System.Threading.Tasks.Task CollectLogsAsync()
	{
		return _logsExporter.CollectAsync();
	}

	private Task ShowAboutWindow()
	{
		return _aboutProvider.ShowAboutAsync();
	}

	private void ShowHelp()
	{
		// With UseShellExecute the URI opens in the system's default handler. HelpCommand runs
		// this only when IsHelpVisible, so the Uri is not null.
		Process.Start(new ProcessStartInfo
		{
			UseShellExecute = true,
			FileName = _helpUriProvider.Uri.ToString()
		});
	}

	#region Commands

	/// <summary>
	/// Each read builds a new command. The CanExecute lambdas evaluate the properties at the moment
	/// they are queried.
	/// </summary>
	public System.Windows.Input.ICommand UpdatePrintersCommand
		=> new AsyncRelayCommand(UpdatePrintersAsync, () => IsUpdatePrintersEnabled);

	public System.Windows.Input.ICommand GeneratePinCommand
		=> new AsyncRelayCommand(GeneratePinAsync, () => IsGeneratePinVisible && IsGeneratePinEnabled);

	public System.Windows.Input.ICommand RefreshClientConfigurationCommand
		=> new AsyncRelayCommand(RefreshClientConfigurationAsync, () => AreAdminOptionsVisible && IsRefreshConfigurationEnabled);

	public System.Windows.Input.ICommand HelpCommand
		=> new RelayCommand(ShowHelp, () => IsHelpVisible);

	/// <summary>
	/// Collect logs and About have no CanExecute, so they are always executable.
	/// </summary>
	public System.Windows.Input.ICommand CollectLogsCommand
		=> new AsyncRelayCommand(() => CollectLogsAsync());

	public System.Windows.Input.ICommand AboutCommand
		=> new AsyncRelayCommand(ShowAboutWindow);

	#endregion

	public void Dispose()
	{
		// Detaches three of the event handlers and ends the options subscription.
		_operationsFactory.OperationCreated -= OnOperationCreated;
		_userSessionManager.StateChanged -= OnUserSessionStateChanged;
		_connectionService.StateChanged -= OnConnectionServiceStateChanged;
		_onOptionsChanged.Dispose();
	}
}
