/*
 * Maps spooler driver records to PrinterDriverInfo, unpacks the 64-bit driver version and stamps
 * the current platform.
 */
using System.Runtime.Versioning;
using DesktopClient.Interop.Windows.Spooler;
using PrinterDriverCore.Models;
using Vanara.PInvoke;
using Version = System.Version;

namespace PrinterDriverCore.Extensions;

[SupportedOSPlatform("windows")]
internal static class DriverInfo8WExtensions
{
	public static PrinterDriverInfo[] ToPrinterDriverInfo(this IEnumerable<WinSpool.DRIVER_INFO_8> driverInfo) =>
		driverInfo.Select(x => new PrinterDriverInfo
		{
			Model = x.pName,
			Version = x.dwlDriverVersion.ToVersion(),
			SetupFile = x.pszInfPath,
			Platform = WellKnownPlatforms.CurrentPlatform,
		}).ToArray();
}
