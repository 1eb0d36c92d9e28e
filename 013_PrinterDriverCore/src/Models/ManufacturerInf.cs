/*
 * Holds one platform-decorated model section from a driver INF's manufacturer entry, parses every
 * such decoration in that entry, and checks the architecture against the running OS.
 */
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace PrinterDriverCore.Models;

public class ManufacturerInf
{
	public string ModelSectionName { get; set; }

	public string Architecture { get; set; }

	public int MajorVersion { get; set; }

	public int MinorVersion { get; set; }

	public int BuildNumber { get; set; }

	public int ProductType { get; set; }

	public int SuiteMask { get; set; }

	/// <summary>
	/// The build number goes in the third Version slot and the revision is always 0, so 6.1 with
	/// build 7600 gives 6.1.7600.0.
	/// </summary>
	public Version Version => new Version(MajorVersion, MinorVersion, BuildNumber, 0);

	/// <summary>
	/// A null architecture counts as valid, and names are compared case-insensitively; an empty
	/// string, which ParseManufactures stores when no architecture follows NT, reaches default and
	/// returns false.
	/// </summary>
	public bool IsValidForCurrentArchitecture()
	{
		if (Architecture == null)
		{
			return true;
		}
		switch (Architecture.ToLower())
		{
		case "x86":
			return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.X86;
		case "amd64":
			return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.X64;
		case "arm":
			return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm;
		case "arm64":
			return RuntimeInformation.OSArchitecture == System.Runtime.InteropServices.Architecture.Arm64;
		default:
			return false;
		}
	}

	/// <summary>
	/// The text before the first comma becomes the section name, so a value without a comma throws.
	/// Each NT match becomes one entry: for "Models, NTamd64.6.1" the match NTamd64.6.1 gives
	/// section Models.NTamd64.6.1, architecture amd64 and version 6.1, with zeros for the rest.
	/// Product type and suite mask are parsed as hex, and matching times out after two seconds.
	/// </summary>
	public static IEnumerable<ManufacturerInf> ParseManufactures(string manufacturerValue)
	{
		string manufacturerSectionName = manufacturerValue.Substring(0, manufacturerValue.IndexOf(',')).Trim();
		List<ManufacturerInf> manufactures = new List<ManufacturerInf>();
		foreach (Match match in Regex.Matches(manufacturerValue, "NT(?<Architecture>[a-zA-Z0-9]+)?([.](?<OSMajorVersion>[\\d]+)?([.](?<OSMinorVersion>[\\d]+)?([.](?<ProductType>0[xX][0-9a-fA-F]+)?([.](?<SuiteMask>0[xX][0-9a-fA-F]+)?([.](?<BuildNumber>[\\d]+))?)?)?)?)?", RegexOptions.None, TimeSpan.FromSeconds(2.0)))
		{
			manufactures.Add(new ManufacturerInf
			{
				ModelSectionName = manufacturerSectionName + "." + match.Value,
				Architecture = (match.Groups["Architecture"].Success ? match.Groups["Architecture"].Value : ""),
				MajorVersion = (match.Groups["OSMajorVersion"].Success ? int.Parse(match.Groups["OSMajorVersion"].Value) : 0),
				MinorVersion = (match.Groups["OSMinorVersion"].Success ? int.Parse(match.Groups["OSMinorVersion"].Value) : 0),
				BuildNumber = (match.Groups["BuildNumber"].Success ? int.Parse(match.Groups["BuildNumber"].Value) : 0),
				ProductType = (match.Groups["ProductType"].Success ? Convert.ToInt32(match.Groups["ProductType"].Value, 16) : 0),
				SuiteMask = (match.Groups["SuiteMask"].Success ? Convert.ToInt32(match.Groups["SuiteMask"].Value, 16) : 0)
			});
		}
		return manufactures;
	}
}
