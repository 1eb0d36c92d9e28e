/*
 * An installed printer's names, port, driver and optional stored configuration.
 */
namespace PrinterDriverCore.Models;

public sealed class PrinterInfo
{
    public string? Name { get; set; }
    public string FriendlyName { get; set; }
    public PortInfo PortInfo { get; set; }
    public PrinterDriverInfo PrinterDriverInfo { get; set; }
    public PrinterConfiguration? PrinterConfiguration { get; set; }
}
