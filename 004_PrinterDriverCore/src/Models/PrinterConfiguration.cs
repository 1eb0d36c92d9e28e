/*
 * Stored printer configuration identified by name, backup file path and hash; equality needs all
 * three to match, with strings compared ordinally.
 */
using Sellerex.Algorithm;

namespace PrinterDriverCore.Models;

public class PrinterConfiguration : IEquatable<PrinterConfiguration>
{
    /// <summary>
    /// Configuration name.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Configuration backup file path.
    /// </summary>
    public string File { get; set; }

    /// <summary>
    /// Printer configuration hash.
    /// </summary>
    public HashValue Hash { get; set; }

    /// <inheritdoc />
    public virtual bool Equals(PrinterConfiguration other)
    {
        // Needs a non-null argument; the object overload filters out null before calling here.
        return string.Equals(Name, other.Name, StringComparison.Ordinal)
               && string.Equals(File, other.File, StringComparison.Ordinal)
               && Equals(Hash, other.Hash);
    }

    public override bool Equals(object? obj)
    {
        return obj is PrinterConfiguration other && Equals(other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Name, File, Hash);
    }
}
