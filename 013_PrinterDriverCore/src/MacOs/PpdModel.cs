/*
 * Reads a PPD printer description, plain or gzip-compressed, into a model of its header fields,
 * and lists the files its driver needs on disk. Parsing reads the first 50 lines and falls back to
 * 500 when the header lies further down. Dependencies are collected in order: first the driver
 * folder, then filter and ICC profile paths not inside it, then fixed manufacturer folders.
 * Equality ignores the file path, so identical headers from different files count as one model.
 */
using Sellerex.Compression;
using System.IO;
using System.Text.RegularExpressions;

namespace PrinterDriverCore.MacOs;

internal sealed class PpdModel : IEquatable<PpdModel>
{
    private static readonly string BasePrinterConfigurationPath = "/etc/cups/ppd/";
    /// <summary>
    /// Captures the first /Library/Printers/&lt;folder&gt; found anywhere in the parsed text, one
    /// level below Printers.
    /// </summary>
    private static readonly string DriverFolderPattern = @"(?<DriverFolder>\/Library\/Printers\/[^\/]*)";
    /// <summary>
    /// Keeps the last token before the closing quote, e.g. *cupsFilter:
    /// "application/vnd.cups-raster 0 /Library/Printers/V/filter" yields
    /// /Library/Printers/V/filter. The pre-filter pattern has no end-of-line anchor.
    /// </summary>
    private static readonly string CupsFilterPattern = @"\*cupsFilter:\s*\"".*\s+(?<FilePath>\S+)\""\s*$";
    private static readonly string CupsFilter2Pattern = @"\*cupsFilter2:\s*\"".*\s+(?<FilePath>\S+)\""\s*$";
    private static readonly string CupsPreFilterPattern = @"\*cupsPreFilter:\s*\"".*\s+(?<FilePath>\S+)\""";
    /// <summary>
    /// Takes the rest of the line after the profile key's colon. A trailing quote can stay in the
    /// capture and is trimmed by the caller.
    /// </summary>
    private static readonly string CupsICCProfilePattern = @"\*cupsICCProfile\s+\S+\/[^:]*:\s*\""?(?<FilePath>.*)\""?\s*$";
    /// <summary>
    /// Every one of these folders that holds a given bare filter name adds an entry.
    /// </summary>
    private static readonly string[] CupsRelativeFileSearchFolders = [
        "/usr/lib/cups/filter",
        "/usr/local/lib/cups/filter",
        "/usr/libexec/cups/filter",
        "/usr/share/cups/filter",
    ];

    private static readonly Dictionary<string, string[]> Manufacture2FolderDependencies =
        new()
        {
            { "Kyocera", ["/Applications/Kyocera Print Panel.app"] }
        };

    /// <summary>
    /// Only these bare filter names are searched in system folders; other relative names add
    /// nothing.
    /// </summary>
    private static readonly string[] KnownFiltersInSystemFolders =
    [
        "kyofilter_F",
        "kyoprefilter_F",
        "kyofilter_C",
        "kyoprefilter_C"
    ];

    public System.Version Version { get; private set; }
    public string Product { get; private set; }
    public string Manufacturer { get; private set; }
    public string Model { get; private set; }
    public string NickName { get; private set; }
    public string DriverFolder { get; private set; }
    public string PCFileName { get; private set; }
    public string PpdFile { get; private set; }
    public bool IsAirPrint { get; private set; }

    public static string GetPpdFile(string printerName)
    {
        var file = Path.Combine(BasePrinterConfigurationPath, printerName + ".ppd");
        if (!File.Exists(file))
            throw new FileNotFoundException();

        return file;
    }

    public static bool TryParse(string filePath, out PpdModel model)
    {
        model = null;
        var file = new FileInfo(filePath);

        if (!File.Exists(filePath))
            return false;

        // A header not found in the first 50 lines is retried with 500, rereading the file from
        // its start.
        return TryParse(file, out model, 50) || TryParse(file, out model, 500);
    }

    private static bool TryParse(FileInfo file, out PpdModel model, int lineCount)
    {
        string content = string.Empty;
        if (file.FullName.IsGzArchiveFile())
            content = string.Join(Environment.NewLine, UnzipGz(file.FullName, lineCount));
        else
            content = string.Join(Environment.NewLine, File.ReadLines(file.FullName).Take(lineCount));

        model = null;

        // Strips the delimiters only when both are present, e.g. "(Foo)" becomes Foo with "( and
        // )". Null passes through unchanged.
        static string RemoveSurroundingPattern(string parameter, string start, string end)
        {
            if (parameter == null)
                return null;

            if (parameter.StartsWith(start) && parameter.EndsWith(end))
                return parameter.Substring(start.Length, parameter.Length - start.Length - end.Length);

            return parameter;
        }

        // Uses the first *Name: value line, trimmed, and strips a quote-parenthesis pair before
        // plain quotes, so *NickName: "Laser 500" gives Laser 500. A match over the two-second
        // timeout throws instead of returning false.
        bool TryGetParameter(string parameterName, out string parameter)
        {
            var pattern = @"\*" + parameterName + @"\:\s*(.*)";
            var match = Regex.Match(content, pattern, RegexOptions.Multiline, TimeSpan.FromSeconds(2));
            parameter = match.Success ? match.Groups[1].Value.Trim() : null;
            parameter = RemoveSurroundingPattern(parameter, "\"(", ")\"");
            parameter = RemoveSurroundingPattern(parameter, "\"", "\"");
            return match.Success;
        }

        var driverFolderMatch = Regex.Match(string.Join(Environment.NewLine, content),
            DriverFolderPattern, RegexOptions.Multiline, TimeSpan.FromSeconds(2));
        // FileVersion must parse as a version, and Manufacturer, ModelName, Product and NickName
        // must all be present. If any one is missing, the whole parse fails.
        if (TryGetParameter("FileVersion", out var fileVersion) && System.Version.TryParse(fileVersion, out var version)
            && TryGetParameter("Manufacturer", out var manufacturer)
            && TryGetParameter("ModelName", out var modelName)
            && TryGetParameter("Product", out var product)
            && TryGetParameter("NickName", out var nickName)
            )
        {
            TryGetParameter("PCFileName", out var pcFileName);

            // AirPrint is true only when APAirPrint parses as boolean true. A missing or
            // non-boolean value leaves it false.
            TryGetParameter("APAirPrint", out var airPrintValue);
            bool.TryParse(airPrintValue, out var airPrint);

            model = new PpdModel
            {
                Version = NormalizeVersion(version),
                Manufacturer = manufacturer,
                Model = modelName,
                Product = product,
                NickName = nickName,
                DriverFolder = driverFolderMatch.Success ? driverFolderMatch.Groups["DriverFolder"].Value : null,
                PCFileName = pcFileName,
                PpdFile = file.FullName,
                IsAirPrint = airPrint
            };

            return true;
        }

        return false;
    }

    /// <summary>
    /// Yields decompressed lines lazily, stopping after lineCount lines or at end of stream. The
    /// streams close when enumeration ends.
    /// </summary>
    private static IEnumerable<string> UnzipGz(string filePath, int lineCount)
    {
        using FileStream originalFileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
        using var decompressionStream = new System.IO.Compression.GZipStream(
            originalFileStream, System.IO.Compression.CompressionMode.Decompress);
        using var reader = new StreamReader(decompressionStream);

        while (lineCount > 0)
        {
            var line = reader.ReadLine();
            if (line == null)
                yield break;

            yield return line;
            lineCount--;
        }
    }

    /// <summary>
    /// Order matters here. The driver folder goes in first, so filter paths inside it are skipped
    /// as already covered. Manufacturer folders come last, so they never suppress filters.
    /// </summary>
    public HashSet<FileSystemInfo> GetDependencyEntries()
    {
        var result = new HashSet<FileSystemInfo>();

        AddDriverFolder(result);
        // Reads the whole PPD, decompressing gzip input as header parsing does.
        var ppdContent = PpdFile.IsGzArchiveFile()
            ? string.Join(Environment.NewLine, UnzipGz(PpdFile, int.MaxValue))
            : File.ReadAllText(PpdFile);
        AddFilesFromPatterns(result, ppdContent);
        AddManufacturerFolders(result);

        return result;
    }

    private void AddDriverFolder(HashSet<FileSystemInfo> entries)
    {
        if (!string.IsNullOrEmpty(DriverFolder))
            entries.Add(new DirectoryInfo(DriverFolder));
    }

    private void AddFilesFromPatterns(HashSet<FileSystemInfo> entries, string content)
    {
        var patterns = new[] { CupsPreFilterPattern, CupsFilterPattern, CupsFilter2Pattern, CupsICCProfilePattern };

        foreach (var pattern in patterns)
            TryParseAndAddFilePath(entries, content, pattern);
    }

    private void TryParseAndAddFilePath(HashSet<FileSystemInfo> entries, string content, string pattern)
    {
        // Only the first match of each pattern is used.
        var match = Regex.Match(content, pattern, RegexOptions.Multiline, TimeSpan.FromSeconds(5));
        if (!match.Success)
            return;

        var filePath = match.Groups["FilePath"].Value.Trim('\"');

        // An absolute path outside listed folders is added even if the file does not exist. With
        // driver folder /Library/Printers/V, the path /Library/Printers/V/f is skipped.
        if (Path.IsPathRooted(filePath) && !IsEntryPartOfDriverFolder(entries, filePath))
        {
            entries.Add(new FileInfo(filePath));
            return;
        }

        if (KnownFiltersInSystemFolders.Contains(filePath) && !IsEntryPartOfDriverFolder(entries, filePath))
            AddRelativeFilePaths(entries, filePath);
    }

    private void AddRelativeFilePaths(HashSet<FileSystemInfo> entries, string file)
    {
        foreach (var folder in CupsRelativeFileSearchFolders)
        {
            var path = Path.Combine(folder, file);
            if (File.Exists(path))
                entries.Add(new FileInfo(path));
        }
    }

    private void AddManufacturerFolders(HashSet<FileSystemInfo> entries)
    {
        // The lookup matches the manufacturer case-sensitively, and only folders that exist are
        // added.
        if (!Manufacture2FolderDependencies.TryGetValue(Manufacturer, out var folders)) return;

        foreach (var existingFolder in folders.Where(Directory.Exists))
            entries.Add(new DirectoryInfo(existingFolder));
    }

    /// <summary>
    /// The trailing separator stops /Library/Printers/V2/f from counting as inside
    /// /Library/Printers/V.
    /// </summary>
    private bool IsEntryPartOfDriverFolder(HashSet<FileSystemInfo> entries, string file)
    {
        return entries.Any(entry => file.StartsWith($"{entry.FullName}{Path.DirectorySeparatorChar}"));
    }

    private static Version NormalizeVersion(Version version)
    {
        int Normalize(int part) => part == -1 ? 0 : part;
        return new Version(version.Major, Normalize(version.Minor), Normalize(version.Build), Normalize(version.Revision));
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as PpdModel);
    }

    /// <summary>
    /// Compares every header field except PpdFile, in line with GetHashCode, so sets and Contains
    /// treat PPDs with identical headers as equal.
    /// </summary>
    public bool Equals(PpdModel other)
    {
        return other != null &&
               EqualityComparer<Version>.Default.Equals(Version, other.Version) &&
               Product == other.Product &&
               Manufacturer == other.Manufacturer &&
               Model == other.Model &&
               NickName == other.NickName &&
               DriverFolder == other.DriverFolder &&
               PCFileName == other.PCFileName &&
               IsAirPrint == other.IsAirPrint;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Version, Product, Manufacturer, Model, NickName, DriverFolder, PCFileName, IsAirPrint);
    }
}
