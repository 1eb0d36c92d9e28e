/*
 * Pairs a printer name with a configuration string; both are plain settable text.
 */
namespace DesktopClient.Shared.RestApi.Models;

public class Driver
{
    public string PrinterName { get; set; }
    public string Configuration { get; set; }
}
