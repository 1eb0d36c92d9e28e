/*
 * Keeps the user's printer driver setup in step with the server: whenever the driver store's
 * captures or the user's queues change, it reloads the user's printers and passes them to the
 * printer driver configurator. Both event subscriptions are made in the constructor and stay
 * active until Dispose. TemporarlyDisableListeningEvents removes them for a while and returns a
 * disposable that adds them back, so callers can make their own changes without triggering
 * updates.
 */
using System;
using DesktopClient.Agent.Library.PrinterManagment;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using Microsoft.Extensions.Logging;
using Nito.Disposables;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.SessionManagment;

internal class PrinterDriverConfigUpdateListener : IPrinterDriverConfigUpdateListener, IDisposable
{
    private readonly ILogger<PrinterDriverConfigUpdateListener> _logger;
    private readonly DriverStoreRepository _driverStoreRepository;
    private readonly IPrinterDriverConfigurator _printerDriverConfigurator;
    private readonly IUserPrintersRepository _userPrintersRepository;
    private readonly IUserQueuesRepository _userQueuesRepository;

	public PrinterDriverConfigUpdateListener(
		ILogger<PrinterDriverConfigUpdateListener> logger,
		DriverStoreRepository driverStoreRepository,
		IPrinterDriverConfigurator printerDriverConfigurator,
		IUserPrintersRepository userPrintersRepository,
        IUserQueuesRepository userQueuesRepository)
    {
        _logger = logger;
        _driverStoreRepository = driverStoreRepository;
		_printerDriverConfigurator = printerDriverConfigurator;
        _userPrintersRepository = userPrintersRepository;
        _userQueuesRepository = userQueuesRepository;

        // From here on, either event starts a full printer update, even while a previous update is
        // still running.
        _driverStoreRepository.DriversCapturesChanged += OnDriverStoreChanged;
        _userQueuesRepository.QueueChanged += OnUserQueuesChanged;
    }

    /// <summary>
    /// Each call should be paired with one disposal of its result, so that both handlers are
    /// attached once again afterwards.
    /// </summary>
    public IDisposable TemporarlyDisableListeningEvents()
    {
		_logger.LogDebug("Temporary disabling of listening for printer driver configuration changes.");

        _driverStoreRepository.DriversCapturesChanged -= OnDriverStoreChanged;
        _userQueuesRepository.QueueChanged -= OnUserQueuesChanged;

		return new AnonymousDisposable(() =>
        {
			_logger.LogDebug("Enabling of listening for printer driver configuration changes.");

			_driverStoreRepository.DriversCapturesChanged += OnDriverStoreChanged;
			_userQueuesRepository.QueueChanged += OnUserQueuesChanged;
		});
	}

	/// <summary>
	/// The queue dictionary from the event is ignored; the printers are always reloaded from the
	/// repository.
	/// </summary>
	private async void OnUserQueuesChanged(object sender, Dictionary<int, Queue> e)
    {
        await UpdatePrintersAsync().ConfigureAwait(false);
	}

	private async void OnDriverStoreChanged(object sender, IEnumerable<DriversCapturesCollection> e)
    {
        await UpdatePrintersAsync();
	}

	private async Task UpdatePrintersAsync()
	{
		// Any failure in loading or configuring is swallowed, so these async void handlers never
		// throw, and the next change simply tries again.
		try
		{
			var printers = await _userPrintersRepository.GetPrintersAsync();
			// Both flags are true here, while PrivateUserSession's first update at startup passes
			// false as the last argument.
			await _printerDriverConfigurator.UpdatePrintersAsync(printers, true, true);
		}
		catch { }
	}

	#region IDisposable
	private bool disposedValue;
    protected virtual void Dispose(bool disposing)
    {
        // The flag makes repeated Dispose calls do nothing after the first.
        if (!disposedValue)
        {
            if (disposing)
            {
	            _driverStoreRepository.DriversCapturesChanged -= OnDriverStoreChanged;
				_userQueuesRepository.QueueChanged -= OnUserQueuesChanged;
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
	}
    #endregion
}
