/*
 * Converts spooler port details into the PortInfo model and classifies each port as Raw, LPR, IPP
 * or Unknown.
 */
using System.Runtime.Versioning;
using DesktopClient.Interop.Windows.Spooler;
using PrinterDriverCore.Models;
using Vanara.PInvoke;

namespace PrinterDriverCore.Extensions;

[SupportedOSPlatform("windows")]
internal static class DetailedPortInfoWExtensions
{
	public static PortInfo ToPortInfo(this DetailedPortInfo detailedPortInfo)
	{
		const string protocolIpp = "IPP Port";

		// Only the TCP port data can mark a port as Raw or LPR. Without TCP data, or with another
		// protocol value, the type stays null at this step.
		PortType? portType = detailedPortInfo.PortDataTcp?.dwProtocol switch
		{
			(uint)ProtocolType.Raw => PortType.Raw,
			(uint)ProtocolType.Lpr => PortType.Lpr,
			_ => null
		};

		string? portUri = null;

		// A port counts as IPP only when no TCP type was found, its description equals "IPP Port"
		// ignoring case, and WSD data exists. In that case the WSD URL also becomes the Uri.
		if (portType is null
			&& string.Equals(detailedPortInfo.PortInfo.pDescription, protocolIpp, StringComparison.InvariantCultureIgnoreCase)
			&& detailedPortInfo.PortDataWsd is not null)
		{
			portType = PortType.Ipp;
			portUri = detailedPortInfo.PortDataWsd!.Value.DeviceOrServiceUrl;
		}

		// Address uses the TCP host and falls back to the WSD URL. Queue and Port stay null when
		// there is no TCP data.
		return new PortInfo
		{
			Name = detailedPortInfo.PortInfo.pPortName,
			Address = detailedPortInfo.PortDataTcp?.sztHostAddress.ToString() ?? detailedPortInfo.PortDataWsd?.DeviceOrServiceUrl,
			Queue = detailedPortInfo.PortDataTcp?.sztQueue.ToString(),
			Port = detailedPortInfo.PortDataTcp?.dwPortNumber,
			PortType = portType ?? PortType.Unknown,
			Uri = portUri
		};
	}
}
