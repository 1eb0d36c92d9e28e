using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.Interop.Windows.Spooler;

public interface IPrintersApi
{
    IEnumerable<PRINTER_INFO_2> EnumPrinters();
    void AddPrinter(string printerName, string portName, string driverName, PRINTER_ATTRIBUTE attributes, string? comment = null);
    void AddPrinter(string printerUri, string printerName, PRINTER_ATTRIBUTE attributes, string? comment = null);
    void UpdatePrinter(string printerName, PRINTER_ATTRIBUTE addAttributes, PRINTER_ATTRIBUTE clearAttributes, string? newName = null);
    void DeletePrinter(string printerName);
}
