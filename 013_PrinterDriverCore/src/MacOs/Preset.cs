/*
 * Pairs a PresetType with a name; records compare equal when both match.
 */
#nullable enable

namespace PrinterDriverCore.MacOs;

public record Preset(PresetType PresetType, string Name);
