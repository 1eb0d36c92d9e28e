/*
 * Empty marker for printer-change feed items. Parse ignores the item and returns a new instance,
 * so only the arrival of a batch matters.
 */
using System.ServiceModel.Syndication;

namespace DesktopClient.PrintMonitor.MacOS.Ipp;

internal class RssPrinterNotification
{
    public static RssPrinterNotification Parse(SyndicationItem item)
    {
        return new RssPrinterNotification();
    }
}
