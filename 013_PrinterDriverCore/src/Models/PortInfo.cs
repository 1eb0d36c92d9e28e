namespace PrinterDriverCore.Models;

/// <summary>
/// Port information
/// </summary>
public sealed class PortInfo : IEquatable<PortInfo>
{
	/// <summary>
	/// The name of the port; spaces are replaced by underscores.
	/// </summary>
	private string? _name;
	public string? Name
	{
		get => _name;
		set => _name = NormalizePortName(value);
	}

	/// <summary>
	/// The print queue, not needed for RAW TCP/IP
	/// </summary>
	public string? Queue { get; set; }

	/// <summary>
	/// The hostname or IP address of the printer port.
	/// </summary>
	public string? Address { get; set; } = "127.0.0.1";

	/// <summary>
	/// The port type, LPR, Raw TCP/IP (9100) or ipp
	/// </summary>
	public PortType PortType { get; set; }

	/// <summary>
	/// The network port number for lpr/raw TCP/IP port type
	/// </summary>
	public uint? Port { get; set; }

	/// <summary>
	/// The full port URI, required for ipp
	/// </summary>
	public string? Uri { get; set; }

	public override bool Equals(object? obj)
	{
		// Ports are equal when their URIs are equal, and Name plays no part. Two differently named
		// ports to one endpoint compare equal.
		return obj is PortInfo other && other.ToUri().Equals(ToUri());
	}

	public bool Equals(PortInfo? other)
	{
		return Equals((object?)other);
	}

	public override int GetHashCode()
	{
		// Hashes the same URI that Equals compares, keeping the two consistent.
		return HashCode.Combine(ToUri());
	}

	public static bool operator ==(PortInfo? left, PortInfo? right)
	{
		return EqualityComparer<PortInfo>.Default.Equals(left, right);
	}

	public static bool operator !=(PortInfo? left, PortInfo? right)
	{
		return !(left == right);
	}

	public static string? NormalizePortName(string? name)
	{ return name?.Replace(" ", "_"); }

	public Uri ToUri()
	{
		return PortType switch
		{
			PortType.Lpr => new Uri($"lpd://{Address}:{Port}/{Queue}"),
			PortType.Ipp => new Uri(Uri!),
			_ => new Uri(Uri ?? $"{PortType.ToString().ToLower()}://{Address}:{Port}/")
		};
	}
}
