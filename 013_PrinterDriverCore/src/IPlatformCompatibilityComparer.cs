/*
 * Contract that decides whether a described printer suits the current platform.
 */
using PrinterDriverCore.Models;

namespace PrinterDriverCore;

internal interface IPlatformCompatibilityComparer
{
	bool IsCompatible(PrinterInfo printerInfo);
}
