/*
 * Holds a printer list and a flag saying whether an update should run only when changed.
 */
using System.Collections.Generic;

namespace DesktopClient.Agent.Library.PrinterManagment
{
    internal struct UpdatePrinterParams
    {
        public IEnumerable<PrinterDriverCore.Models.PrinterInfo> Printers { get; set; }

        public bool OnlyIfChanged { get; set; }
    }
}
