/*
 * Lists platform identifiers. CurrentPlatform joins win, or macos for any non-Windows OS, with the
 * lowercase architecture, giving for example macos-arm64 on an Arm64 Mac.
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

	public static string CurrentPlatform => $"{(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "win" : MacOs)}-{RuntimeInformation.OSArchitecture.ToString().ToLower()}";
}
