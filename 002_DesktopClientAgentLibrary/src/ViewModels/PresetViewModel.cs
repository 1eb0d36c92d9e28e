/*
 * Holds a macOS printer preset's type and name for a selection list, and new presets start
 * selected.
 */
using PrinterDriverCore.MacOs;

namespace DesktopClient.Agent.Library.ViewModels;

public class PresetViewModel
{
    public PresetType PresetType { get; }
    public string Name { get; }

    public bool Selected { get; set; } = true;

    public PresetViewModel(Preset preset)
    {
        PresetType = preset.PresetType;
        Name = preset.Name;
    }
}
