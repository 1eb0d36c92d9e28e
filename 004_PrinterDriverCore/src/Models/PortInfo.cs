/*
 * Printer port whose identity is its URI: equality and hashing both compare ToUri() results, so
 * ports that differ only in Name count as equal.
 */
namespace PrinterDriverCore.Models;

public sealed class PortInfo : IEquatable<PortInfo>
{
    public string Name { get; set; }
    public string Queue { get; set; }
    public PortType PortType { get; set; }
    public uint? Port { get; set; }
    public string Uri { get; set; }
    public string Address { get; set; } = "127.0.0.1";

    public override bool Equals(object? obj)
    {
        return obj is PortInfo other && other.ToUri().Equals(ToUri());
    }

    public bool Equals(PortInfo? other)
    {
        return Equals((object?)other);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(ToUri());
    }

    /// <summary>
    /// Going through the default comparer makes two nulls equal and a single null unequal, without
    /// calling ToUri on null.
    /// </summary>
    public static bool operator ==(PortInfo left, PortInfo right)
    {
        return EqualityComparer<PortInfo>.Default.Equals(left, right);
    }

    public static bool operator !=(PortInfo left, PortInfo right)
    {
        return !(left == right);
    }

    public Uri ToUri()
    {
        switch (PortType)
        {
            case PortType.Lpr:
                return new Uri($"lpd://{Address}:{Port}/{Queue}");
            case PortType.Ipp:
                return new Uri(Uri);
            default:
                return new Uri(Uri ?? $"{PortType.ToString().ToLower()}://{Address}:{Port}/");
        }
    }
}
