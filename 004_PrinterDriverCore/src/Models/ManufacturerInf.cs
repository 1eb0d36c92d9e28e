/*
 * Describes one decorated models-section entry from a Windows INF Manufacturer value and decides
 * whether it applies to the running machine. ParseManufactures takes the manufacturer name before
 * the first comma and turns each NT decoration into one instance.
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
    public Version Version => new(MajorVersion, MinorVersion, BuildNumber, 0);

    /// <summary>
    /// Only a null Architecture counts as valid everywhere. The parser stores an empty string when
    /// a decoration has no architecture, and that reaches the default case and returns false.
    /// </summary>
    public bool IsValidForCurrentArchitecture()
    {
        if (Architecture == null)
        {
            return true;
        }

        // Lower-casing makes the match case-insensitive, so NTamd64 and NTAMD64 both require an
        // X64 OS.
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

    public static IEnumerable<ManufacturerInf> ParseManufactures(string manufacturerValue)
    {
        // With no comma, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
        var startIndex = manufacturerValue.IndexOf(',');
        var strManufacturerName = manufacturerValue.Substring(0, startIndex).Trim();

        var list = new List<ManufacturerInf>();
        var matches = Regex.Matches(manufacturerValue,
            @"NT(?<Architecture>[a-zA-Z0-9]+)?([.](?<OSMajorVersion>[\d]+)?([.](?<OSMinorVersion>[\d]+)?([.](?<ProductType>0[xX][0-9a-fA-F]+)?([.](?<SuiteMask>0[xX][0-9a-fA-F]+)?([.](?<BuildNumber>[\d]+))?)?)?)?)?",
            RegexOptions.None, TimeSpan.FromSeconds(2));
        foreach (Match match in matches)
        {
            list.Add(new ManufacturerInf
            {
                ModelSectionName = strManufacturerName + "." + match.Value,
                Architecture = match.Groups["Architecture"].Success ? match.Groups["Architecture"].Value : "",
                MajorVersion = match.Groups["OSMajorVersion"].Success
                    ? int.Parse(match.Groups["OSMajorVersion"].Value)
                    : 0,
                MinorVersion = match.Groups["OSMinorVersion"].Success
                    ? int.Parse(match.Groups["OSMinorVersion"].Value)
                    : 0,
                BuildNumber = match.Groups["BuildNumber"].Success ? int.Parse(match.Groups["BuildNumber"].Value) : 0,
                ProductType = match.Groups["ProductType"].Success
                    ? Convert.ToInt32(match.Groups["ProductType"].Value, 16)
                    : 0,
                SuiteMask = match.Groups["SuiteMask"].Success
                    ? Convert.ToInt32(match.Groups["SuiteMask"].Value, 16)
                    : 0
            });
        }

        return list;
    }
}
