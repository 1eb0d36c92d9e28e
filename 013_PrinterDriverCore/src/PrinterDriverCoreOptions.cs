/*
 * Option values for driver storage, queue port, IPP URL and port prefix.
 */
namespace PrinterDriverCore;

public class PrinterDriverCoreOptions
{
    public string DriverStorageFolder { get; set; }
    public int DefaultQueuePort { get; set; }
    public Uri IppServerUrl { get; set; }
    public string PortPrefixName { get; set; } = "DC_PORT_";
}
