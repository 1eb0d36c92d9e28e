using Sellerex.Algorithm;

namespace PrinterDriverCore.Printers
{
    /// <summary>
    /// Contains the printer exported files path.
    /// </summary>
    /// <param name="DriverFile">File with the printer driver.</param>
    /// <param name="DriverHash">Printer driver hash.</param>
    /// <param name="ConfigurationFile">Printer configuration file path.</param>
    /// <param name="ConfigurationHash">Printer configuration hash.</param>
    public record ExportedPrinter(string DriverFile, HashValue DriverHash, string ConfigurationFile,
        HashValue ConfigurationHash);
}
