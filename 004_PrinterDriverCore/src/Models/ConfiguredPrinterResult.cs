/*
 * Progress state for a run that configures several printers; only CurrentPrinter is guarded by a
 * lock.
 */
namespace PrinterDriverCore.Models;

public class ConfiguredPrinterResult
{
    /// <summary>
    /// Guards CurrentPrinter alone; the other properties are plain auto-properties with no
    /// synchronization.
    /// </summary>
    private readonly object _lock = new();
    private string? _currentPrinter;

    public ConfiguringState State { get; set; }
    public int TotalPrinters { get; set; }
        
    public int CurrentPrinterIndex { get; set; }

    public string? CurrentPrinter
    {
        get
        {
            lock (_lock)
            {
                return _currentPrinter;
            }
        }
        set
        {
            lock (_lock)
            {
                _currentPrinter = value;
            }
        }
    }
        
    public bool AnyPrinterConfigurationFailed { get; set; }
}
