using Claunia.PropertyList;
using PrinterDriverCore.MacOs;

namespace DesktopClient.Tests.DriverCore;

/// <summary>
/// PresetParser reads and writes under the fixed macOS path /Users/{user}/Library/Preferences; the
/// tests use a unique user folder there and remove it afterwards.
/// </summary>
public sealed class PresetParserTests : IDisposable
{
    private readonly bool _usersExisted = Directory.Exists("/Users");
    private readonly string _user = "dc-test-" + Guid.NewGuid().ToString("N")[..8];
    private readonly string _preferences;
    private readonly string _saveTo = Path.GetTempFileName();

    public PresetParserTests()
    {
        _preferences = Directory.CreateDirectory($"/Users/{_user}/Library/Preferences").FullName;
        WritePresets(Path.Combine(_preferences, "com.apple.print.custompresets.plist"), ("Draft", PresetType.Custom, "global"));
        WritePresets(PresetParser.PrinterPresetsPath(_user, "P1"), ("Draft", PresetType.Custom, "printer"), ("Duplex", PresetType.Job, "printer"));
    }

    public void Dispose()
    {
        Directory.Delete($"/Users/{_user}", true);
        if (!_usersExisted && !Directory.EnumerateFileSystemEntries("/Users").Any())
            Directory.Delete("/Users");
        File.Delete(_saveTo);
    }

    private static void WritePresets(string file, params (string Name, PresetType Type, string Origin)[] presets)
    {
        var info = new NSArray(presets.Length);
        var root = new NSDictionary { { "com.apple.print.customPresetsInfo", info } };
        foreach (var (name, type, origin) in presets)
        {
            root.Add(name, new NSDictionary { { "origin", origin } });
            info.Add(new NSDictionary { { "PresetBehavior", (long)type }, { "PresetName", name } });
        }
        PropertyListParser.SaveAsXml(root, new FileInfo(file));
    }

    [Fact]
    public void PresetsSavedForPrinter_LoadBack_WithGlobalCopyWinningOnNameClash()
    {
        Preset[] presets = [new(PresetType.Custom, "Draft"), new(PresetType.Job, "Duplex")];
        Assert.Equal([new Preset(PresetType.Custom, "Draft")], PresetParser.ParseGlobalPresets(_user));

        PresetParser.SavePresetsForPrinter(_user, _saveTo, "P1", presets);
        File.Copy(_saveTo, PresetParser.PrinterPresetsPath(_user, "P2"));

        Assert.Equal(presets, PresetParser.ParseForPrinter(_user, "P2"));
        var saved = (NSDictionary)PropertyListParser.Parse(_saveTo);
        Assert.Equal("global", ((NSDictionary)saved["Draft"])["origin"].ToString());
        Assert.Equal("printer", ((NSDictionary)saved["Duplex"])["origin"].ToString());
    }

    [Fact]
    public void SavingUnknownPreset_Throws_AndPrinterWithoutFile_HasNoPresets()
    {
        File.Delete(_saveTo);

        Assert.Throws<InvalidOperationException>(() =>
            PresetParser.SavePresetsForPrinter(_user, _saveTo, "P1", [new Preset(PresetType.Job, "Missing")]));
        Assert.False(File.Exists(_saveTo));
        Assert.Empty(PresetParser.ParseForPrinter(_user, "NoSuchPrinter"));
    }
}
