/*
 * Kinds of macOS printing preset: job presets and custom presets.
 */
namespace PrinterDriverCore.MacOs;

public enum PresetType
{
    Job,
    Custom
};
