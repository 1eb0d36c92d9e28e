/*
 * Stages of a printer configuration run, from removing printers through to completion.
 */
using Newtonsoft.Json;

namespace PrinterDriverCore.Models;

public enum ConfiguringState
{
	RemovingPrinters,
	AddingPrinters,
	ConfiguringPrinters,
	Configured
}
