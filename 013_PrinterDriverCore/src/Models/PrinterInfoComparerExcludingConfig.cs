/*
 * Treats two printers as the same when name, port and driver match, and ignores configuration.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrinterDriverCore.Models;

public class PrinterInfoComparerExcludingConfig : IEqualityComparer<PrinterInfo>
{
	/// <summary>
	/// Names fall back from FriendlyName to Name. IPP printers need only name and port to match;
	/// other printers also need the same model and the same major.minor driver version, so 3.1.5
	/// and 3.1.9 match.
	/// </summary>
	public bool Equals(PrinterInfo x, PrinterInfo y)
	{
		string xName = x?.FriendlyName ?? x?.Name;
		string yName = y?.FriendlyName ?? y?.Name;
		if (xName == yName && x?.PortInfo == y?.PortInfo)
		{
			if (x?.PortInfo.PortType == PortType.Ipp)
			{
				return true;
			}
			if (x?.PrinterDriverInfo.Version.ToString(2) == y?.PrinterDriverInfo.Version.ToString(2))
			{
				return x?.PrinterDriverInfo.Model == y?.PrinterDriverInfo.Model;
			}
		}
		return false;
	}

	/// <summary>
	/// Mirrors Equals, so IPP printers hash only name and port.
	/// </summary>
	public int GetHashCode([DisallowNull] PrinterInfo obj)
	{
		if (obj.PortInfo.PortType != PortType.Ipp)
		{
			return HashCode.Combine(obj.FriendlyName ?? obj.Name, obj.PortInfo, obj.PrinterDriverInfo?.Version.ToString(2), obj.PrinterDriverInfo?.Model);
		}
		return HashCode.Combine(obj.FriendlyName ?? obj.Name, obj.PortInfo);
	}
}
