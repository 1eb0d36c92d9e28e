/*
 * Loads the printers the capturer reports as exportable into a list of selectable items, then
 * sends the selected ones to the capturer as capture requests while showing progress.
 * InitializeAsync must run first. It fills PrinterDrivers and hooks each item's PropertyChanged,
 * which keeps UploadButtonEnabled and the CanExecute of CaptureCommand in step with the selection.
 * IsLoading stays true while loading or capturing. A load failure goes to the error provider and
 * raises CloseRequested, as does the end of the user session; Dispose removes the handlers.
 */
using CommunityToolkit.Mvvm.Input;
using DesktopClient.Agent.Library.Collections;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using PrinterDriverCore.MacOs;
using PrinterDriverCore.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.ViewModels;

public class CaptureDriversViewModel : NotifyPropertyModel, IDisposable
{
	private PrinterDriverViewModel  _activePrinter;
	private UiRangeObservableCollection<IListItemView> _printerDrivers;
	private bool _isLoading;
	private string _progressLabel;
	private readonly IPrinterCapturer _printerCapturer;
	private readonly ILogger<CaptureDriversViewModel> _logger;
	private readonly ITranslationProvider _translationProvider;
	private readonly UploadDriversUserErrorProvider _captureDriversUserErrorProvider;
	private PrinterDriverViewModel _selectedPrinter;
	private readonly UserSession _userSession;
	/// <summary>
	/// Guards Dispose so the handlers are removed at most once, however often Dispose is called.
	/// </summary>
	private bool disposedValue;
	/// <summary>
	/// Backing field for CaptureCommand. It stays null until the command is first read, so
	/// OnPrinterPropertyChanged only notifies a command that exists.
	/// </summary>
	private AsyncRelayCommand _captureCommand;

	public event EventHandler CloseRequested;

	public IWindow Window { get; set; }

	/// <summary>
	/// The command is created on first read and reused. Its CanExecute reads UploadButtonEnabled at the time it is
	/// queried.
	/// </summary>
	public ICommand CaptureCommand
		=> _captureCommand ??= new AsyncRelayCommand(CapturePrinters, () => UploadButtonEnabled);

	public PrinterDriverViewModel ActivePrinter
	{
		get => _activePrinter;
		set => SetValue(ref _activePrinter, value);
	}

	public bool IsLoading
	{
		get => _isLoading;
		set => SetValue(ref _isLoading, value);
	}

	public string ProgressLabel
	{
		get => _progressLabel;
		set => SetValue(ref _progressLabel, value);
	}

	public IPrinterCapturer PrinterCapturer => _printerCapturer;

	/// <summary>
	/// True only when the list exists and at least one item is selected. A null list gives null ==
	/// true, which is false.
	/// </summary>
	public bool UploadButtonEnabled => PrinterDrivers?.Any(printer => printer.Selected) == true;

	public UserViewModel User { get; }

	public UiRangeObservableCollection<IListItemView> PrinterDrivers
	{
		get => _printerDrivers;
		set => SetValue(ref _printerDrivers, value);
	}

	public PrinterDriverViewModel SelectedPrinter
	{
		get => _selectedPrinter;
		set => SetValue(ref _selectedPrinter, value);
	}

	public CaptureDriversViewModel(
		ILogger<CaptureDriversViewModel> logger,
		ITranslationProvider translationProvider,
		UploadDriversUserErrorProvider captureDriversUserErrorProvider,
		IPrinterCapturer printerCapturer,
		UserSessionManager userSessionManager)
	{
		_logger = logger;
		_translationProvider = translationProvider;
		_captureDriversUserErrorProvider = captureDriversUserErrorProvider;
		_printerCapturer = printerCapturer;
		_userSession = userSessionManager.UserSession;
		// Subscribed here and removed in Dispose. When the session ends, the window is asked to
		// close.
		_userSession.SessionEnded += OnUserLoggedOut;
		User = new UserViewModel(_userSession.User);
	}

	private void OnUserLoggedOut(object sender, EventArgs e)
	{
		CloseRequested?.Invoke(this, EventArgs.Empty);
	}

	public async Task InitializeAsync()
	{
		try
		{
			// The finally block resets IsLoading whether loading succeeds, reports a failure or
			// throws.
			IsLoading = true;

			var success = await PreparePrinterDriversAsync();

			if (!success)
			{
				CloseRequested.Invoke(this, EventArgs.Empty);
			}
		}
		finally
		{
			IsLoading = false;
		}
	}

	/// <summary>
	/// Returns false after logging and reporting the error if fetching the printers or building the
	/// list fails. For a lost IPC connection only the message is logged; other exceptions are
	/// logged in full.
	/// </summary>
	private async Task<bool> PreparePrinterDriversAsync()
	{
		IEnumerable<PrinterInfo> printerDrivers;

		try
		{
			printerDrivers = await _printerCapturer.GetExportablePrinters();
		}
		catch (Ipc.Client.ClientIsNotConnectedException clie)
		{
			_logger.LogError("Failed to load printers. | Error={Message}", clie.Message);
			await _captureDriversUserErrorProvider.ProcessDesktopServiceException(Window, clie);
			return false;
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Failed to load printers.");
			await _captureDriversUserErrorProvider.ProcessDesktopServiceException(Window, e);
			return false;
		}

		try
		{
			// Each PrinterInfo is wrapped by PrinterDriverViewModel.FromPrinterInfo. If this
			// throws, the source printers are logged as JSON so the failing data can be inspected.
			PrinterDrivers = new UiRangeObservableCollection<IListItemView>(printerDrivers.Select(PrinterDriverViewModel.FromPrinterInfo));

			// Every item gets the selection handler, and Dispose removes the same handler from
			// each item.
			PrinterDrivers.ForEach(p => p.PropertyChanged += OnPrinterPropertyChanged);
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Failed to load printers | PrintersDto={PrintersDto}", JsonConvert.SerializeObject(printerDrivers));
			await _captureDriversUserErrorProvider.ProcessDesktopServiceException(Window, e);
			return false;
		}

		return true;
	}

	private void OnPrinterPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		// Only changes to Selected matter here. They raise a change for UploadButtonEnabled and
		// make the command re-query CanExecute, which enables or disables the button.
		if (e.PropertyName == nameof(IListItemView.Selected))
		{
			OnPropertyChangingChanged(nameof(UploadButtonEnabled));
			_captureCommand?.NotifyCanExecuteChanged();
		}
	}

	private async Task CapturePrinters()
	{
		IEnumerable<PrinterCaptureRequest> captureRequests;

		// On macOS each request carries only the presets the user selected. The presets are set on
		// the objects that CloneJson returns, and the request gets printerInfo holding that
		// configuration, not printerDriver.PrinterInfo.
		if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
		{
			captureRequests = PrinterDrivers
				.OfType<PrinterDriverViewModel>()
				.Where(printerDriver => printerDriver.Selected)
				.Select(printerDriver =>
				{
					var printerConfiguration = (printerDriver.PrinterInfo.PrinterConfiguration as PrinterConfigurationMac).CloneJson();
					var printerInfo = printerDriver.PrinterInfo.CloneJson();

					printerConfiguration.Presets = printerDriver.Presets.Where(preset => preset.Selected)
						.Select(preset => new Preset(preset.PresetType, preset.Name));

					printerInfo.PrinterConfiguration = printerConfiguration;

					return new PrinterCaptureRequest(printerDriver.ConfigurationName, printerDriver.Notes, printerInfo);
				});
		}
		else
		{
			// On other platforms the PrinterInfo of each selected item is sent as it is. Both
			// queries are deferred LINQ and are evaluated each time CaptureAsync or
			// OnProgressChanged enumerates them.
			captureRequests = PrinterDrivers
				.Where(printerDriver => printerDriver.Selected)
				.OfType<PrinterDriverViewModel>()
				.Select(printerDriver => new PrinterCaptureRequest(printerDriver.ConfigurationName, printerDriver.Notes, printerDriver.PrinterInfo));
		}

		IsLoading = true;

		// Progress<T> posts each report to the synchronization context captured when it is built
		// here, so OnProgressChanged runs in that context.
		var progress = new Progress<CaptureProgress>(captureProgress => OnProgressChanged(captureProgress, captureRequests));

		try
		{
			var result = await _printerCapturer.CaptureAsync(captureRequests, progress);

			// A result other than Success is handed to the error provider. Exceptions from
			// CaptureAsync are not caught here; the finally block only resets IsLoading.
			if (result.Result != CaptureResultType.Success)
			{
				await _captureDriversUserErrorProvider.ProcessException(Window, result);
			}
		}
		finally
		{
			IsLoading = false;
		}
	}

	private void OnProgressChanged(CaptureProgress captureProgress, IEnumerable<PrinterCaptureRequest> captureRequests)
	{
		// The position shown is the count of requests that TakeUntil yields up to the one whose
		// printer name matches the report. For example, if it yields 3 of 5 requests, the label
		// starts with the third request's ProfileName and reads 3/5.
		var drivers = captureRequests.TakeUntil(printer => printer.PrinterInfo.Name == captureProgress.PrinterName);
		var driversCount = drivers.Count();
		var printer = drivers.Last();
		var progressTitle = $"{printer.ProfileName} {driversCount}/{captureRequests.Count()}";

		// States other than these three leave ProgressLabel unchanged.
		switch (captureProgress.State)
		{
			case CaptureState.ExportingPrinter:
				UpdateExportingPrinterTitle(progressTitle);
				break;

			case CaptureState.UploadingDriver:
				UpdateUploadDriverProgressTitle(progressTitle, captureProgress.Progress);
				break;

			case CaptureState.UploadingConfiguration:
				UpdateUploadingPrinterConfigurationProgress(progressTitle, captureProgress.Progress);
				break;
		}
	}

	private void UpdateExportingPrinterTitle(string progressTitle)
	{
		ProgressLabel = progressTitle + Environment.NewLine + _translationProvider.GetTranslation("CaptureDriversWindow.ExportingDriver");
	}

	private void UpdateUploadDriverProgressTitle(string progressTitle, double progress)
	{
		// The translated text is used as a format string, and progress fills its first
		// placeholder.
		ProgressLabel = progressTitle + Environment.NewLine + string.Format(_translationProvider.GetTranslation("CaptureDriversWindow.UploadingDriver"), progress);
	}

	private void UpdateUploadingPrinterConfigurationProgress(string progressTitle, double progress)
	{
		ProgressLabel = progressTitle + Environment.NewLine + string.Format(_translationProvider.GetTranslation("CaptureDriversWindow.UploadingPrinterConfiguration"), progress);
	}

	#region IDisposable

	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			// Managed cleanup runs only when called through Dispose(). It detaches from the
			// session and from every list item.
			if (disposing)
			{
				_userSession.SessionEnded -= OnUserLoggedOut;
				PrinterDrivers?.ForEach(p => p.PropertyChanged -= OnPrinterPropertyChanged);
			}

			disposedValue = true;
		}
	}

	public void Dispose()
	{
		// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
		Dispose(disposing: true);
		// Tells the garbage collector that no finalizer needs to run for this object.
		GC.SuppressFinalize(this);
	}

	#endregion
}
