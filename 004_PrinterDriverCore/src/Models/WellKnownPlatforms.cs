/*
 * Platform identifiers; CurrentPlatform prefixes win on Windows and macos on any other OS, e.g.
 * macos-arm64.
 */
using System.Runtime.InteropServices;

namespace PrinterDriverCore.Models;

internal static class WellKnownPlatforms
{
    public const string WindowsX64 = "win-x64";
    public const string WindowsArm64 = "win-arm64";
    public const string MacOsX64 = "macos-x64";
    public const string MacOsArm64 = "macos-arm64";
    public const string MacOs = "macos";

    public static string CurrentPlatform =>
        $"{(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "win" : WellKnownPlatforms.MacOs)}-{RuntimeInformation.OSArchitecture.ToString().ToLower()}";
}
