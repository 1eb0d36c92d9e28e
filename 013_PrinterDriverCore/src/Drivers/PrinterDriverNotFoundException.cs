/*
 * Signals a failed printer driver lookup, offering the standard exception constructors plus one
 * that builds its message from the driver info's model.
 */
using System;
using PrinterDriverCore.Models;

namespace PrinterDriverCore.Drivers;

public class PrinterDriverNotFoundException : Exception
{
    public PrinterDriverNotFoundException()
    {
    }

    /// <summary>
    /// The message embeds printerDriverInfo.Model, so passing null here throws
    /// NullReferenceException before the base constructor runs.
    /// </summary>
    public PrinterDriverNotFoundException(PrinterDriverInfo printerDriverInfo)
        : base($"Printer driver not found | Model={printerDriverInfo.Model} ")
    {
    }

    public PrinterDriverNotFoundException(string message) : base(message)
    {
    }

    public PrinterDriverNotFoundException(string message, Exception innerException) :
        base(message, innerException)
    {
    }
}
