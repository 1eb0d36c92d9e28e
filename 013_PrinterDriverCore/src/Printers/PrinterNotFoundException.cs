namespace PrinterDriverCore.Printers;

/// <summary>
/// Exception thrown when an operation targets a printer that cannot be found
/// </summary>
public class PrinterNotFoundException : Exception
{
	/// <summary>
	/// Standard constructor set, so callers can add a message or wrap a cause.
	/// </summary>
	public PrinterNotFoundException() { }
	public PrinterNotFoundException(string message) : base(message) { }
	public PrinterNotFoundException(string message, Exception innerException) : base(message, innerException) { }
}
