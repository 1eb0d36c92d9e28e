/*
 * Reads and writes macOS print preset property lists for a user. Presets come either from the
 * user's global preset file or from the file for one printer, and are listed from the
 * customPresetsInfo array of each. Saving builds a new property list for a printer by copying each
 * requested preset's stored settings from those two files and writing a matching info array.
 */
using System.Text.Json;
using Claunia.PropertyList;

namespace PrinterDriverCore.MacOs;

public static class PresetParser
{
    private const string CustomPresetsInfoKey = "com.apple.print.customPresetsInfo";
    private const string PresetBehaviorkey    = "PresetBehavior";
    private const string PresetNameKey        = "PresetName";

    private static string GlobalPresetsPath(string username) =>
        $"/Users/{username}/Library/Preferences/com.apple.print.custompresets.plist";

    public static string PrinterPresetsPath(string username, string printerName) =>
        $"/Users/{username}/Library/Preferences/com.apple.print.custompresets.forprinter.{printerName}.plist";

    public static IEnumerable<Preset> ParseGlobalPresets(string forUser)
        => Parse(GlobalPresetsPath(forUser));

    public static IEnumerable<Preset> ParseForPrinter(string forUser, string printerName)
        => Parse(PrinterPresetsPath(forUser, printerName));

    /// <summary>
    /// The result is written to saveTo, not to the printer's preset path, and replaces that file's
    /// content.
    /// </summary>
    public static void SavePresetsForPrinter(string forUser, string saveTo, string printerName, IEnumerable<Preset> presets)
    {
        var globalPresetsPath  = GlobalPresetsPath(forUser);
        var priorPresets       = File.Exists(globalPresetsPath) ? (NSDictionary)PropertyListParser.Parse(globalPresetsPath) : new NSDictionary();
        var priorPrinterPresets = File.Exists(PrinterPresetsPath(forUser, printerName))
                                      ? (NSDictionary)PropertyListParser.Parse(PrinterPresetsPath(forUser, printerName))
                                      : new NSDictionary();
        
        var customPresetsInfo    = new NSArray(presets.Count());
        var currentPrinterPresets = new NSDictionary(presets.Count()) { { CustomPresetsInfoKey, customPresetsInfo } };
        foreach (var preset in presets)
        {
            // The global file is checked first, so when both files hold a preset with the same
            // name, the global settings are used.
            if (!priorPresets.TryGetValue(preset.Name, out var priorPreset) && !priorPrinterPresets.TryGetValue(preset.Name, out priorPreset))
            {
                // One unknown name aborts the whole save before anything is written.
                throw new InvalidOperationException("Requested preset doesn't exist. | PresetName=" + preset.Name);
            }
            currentPrinterPresets.Add(preset.Name, priorPreset);
            customPresetsInfo.Add(new NSDictionary
            {
                { PresetBehaviorkey, (long)preset.PresetType },
                { PresetNameKey, (object)preset.Name }
            });
        }

        PropertyListParser.SaveAsXml(currentPrinterPresets, new FileInfo(saveTo));

    }

    /// <summary>
    /// A missing file or one without the info array gives an empty sequence instead of an error.
    /// </summary>
    private static IEnumerable<Preset> Parse(string filePath)
    {
        if (!File.Exists(filePath))
        {
            return Enumerable.Empty<Preset>();
        }

        if (((NSDictionary)PropertyListParser.Parse(filePath)).TryGetValue(CustomPresetsInfoKey, out var customPresetsNSObject) &&
            customPresetsNSObject is NSArray customPresets)
        {
            // Entries are converted lazily, when the caller enumerates the result.
            return customPresets.Select(preset =>
            {
                var nsPreset = preset as NSDictionary;
                // PresetBehavior is stored as a number, so its string form, for example "1", is
                // parsed by numeric value into PresetType.
                return new Preset(Enum.Parse<PresetType>(nsPreset[PresetBehaviorkey].ToString()), nsPreset[PresetNameKey].ToString());
            });
        }

        return Enumerable.Empty<Preset>();
    }
}
