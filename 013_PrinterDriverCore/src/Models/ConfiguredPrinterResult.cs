// Get results/status of configured printers

namespace PrinterDriverCore.Models;

public class ConfiguredPrinterResult
{
	// The current state of the printer configuration work
	public ConfiguringState State { get; set; }

	public int TotalPrinters { get; set; }

	public int CurrentPrinterIndex { get; set; }

	/// <summary>
	/// Only CurrentPrinter is read and written under this lock.
	/// </summary>
	private readonly object _lock = new();
	private string? _currentPrinter;
	public string? CurrentPrinter
	{
		get { lock (_lock) return _currentPrinter; }
		set { lock (_lock) _currentPrinter = value; }
	}

	public bool AnyPrinterConfigurationFailed { get; set; }
}
