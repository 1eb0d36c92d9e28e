/*
 * Groups a printer's system and display names with its port, driver and applied configuration.
 */
namespace PrinterDriverCore.Models;

public sealed class PrinterInfo
{
	public string Name { get; set; }

	public string FriendlyName { get; set; }

	public PortInfo PortInfo { get; set; }

	public PrinterDriverInfo PrinterDriverInfo { get; set; }

	public PrinterConfiguration PrinterConfiguration { get; set; }
}
