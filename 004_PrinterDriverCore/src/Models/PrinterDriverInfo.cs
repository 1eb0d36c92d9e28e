/*
 * Driver identity made of model, version, setup file, hash and platform; equality and hashing use
 * all five, with strings compared ordinally.
 */
using Sellerex.Algorithm;

namespace PrinterDriverCore.Models;

/// <summary>
/// Printer driver information.
/// </summary>
public class PrinterDriverInfo : IEquatable<PrinterDriverInfo>
{
    public string Model { get; init; }
    /// <summary>
    /// Version and SetupFile stay settable while the rest are init-only. Both feed GetHashCode, so
    /// changing them moves an instance's hash inside a hashed collection.
    /// </summary>
    public Version Version { get; set; }
    public string SetupFile { get; set; }
    public HashValue Hash { get; init; }
    public string Platform { get; init; }

    /// <inheritdoc />
    public virtual bool Equals(PrinterDriverInfo other)
    {
        return string.Equals(Model, other.Model, StringComparison.Ordinal)
               && Equals(Version, other.Version)
               && string.Equals(SetupFile, other.SetupFile, StringComparison.Ordinal)
               && Equals(Hash, other.Hash)
               && string.Equals(Platform, other.Platform, StringComparison.Ordinal);
    }

    public override bool Equals(object? obj)
    {
        return obj is PrinterDriverInfo other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Model, Version, SetupFile, Hash, Platform);
    }
}
