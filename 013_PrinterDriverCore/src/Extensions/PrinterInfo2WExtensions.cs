/*
 * Builds PrinterInfo records from spooler printer entries. Each entry is joined with the installed
 * driver versions by driver name and with the port details by port name.
 */
using System.Runtime.Versioning;
using DesktopClient.Interop.Windows.Spooler;
using PrinterDriverCore.Models;
using Vanara.PInvoke;

namespace PrinterDriverCore.Extensions;

[SupportedOSPlatform("windows")]
internal static class PrinterInfo2WExtensions
{
	public static IEnumerable<PrinterInfo> ToPrinterInfo(
		this IEnumerable<WinSpool.PRINTER_INFO_2> printerInfos,
		IDriversApi driversApi,
		IPortsApi portsApi)
	{
		// ToDictionary throws if two drivers share a model name. A printer whose driver is missing
		// from this map throws when the result is enumerated.
		var drivers = driversApi.EnumPrinterDrivers()
			.ToPrinterDriverInfo()
			.ToDictionary(x => x.Model, y => y.Version);

		// DistinctBy keeps the first port for each name, so ToDictionary cannot hit duplicate
		// keys. A printer with no matching port gets a null PortInfo.
		var ports = portsApi.EnumPorts()
			.DistinctBy(port => port.PortInfo.pPortName)
			.ToDictionary(x => x.PortInfo.pPortName);

		return printerInfos.Select(printer => new PrinterInfo
		{
			Name = printer.pPrinterName.ToString(),
			PortInfo = ports.TryGetValue(printer.pPortName, out var portInfo) ? portInfo.ToPortInfo() : null,
			PrinterDriverInfo = new PrinterDriverInfo
			{
				Model = printer.pDriverName,
				Version = drivers[printer.pDriverName],
				Platform = WellKnownPlatforms.CurrentPlatform,
			},
		});
	}
}
