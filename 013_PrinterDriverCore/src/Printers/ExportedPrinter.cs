/*
 * Immutable record pairing an exported driver file and configuration file, each with its
 * HashValue.
 */
using Sellerex.Algorithm;

namespace PrinterDriverCore.Printers;

public record ExportedPrinter(string DriverFile, HashValue DriverHash, string ConfigurationFile, HashValue ConfigurationHash);
