using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.Interop.Windows.Spooler;

/// <summary>
/// A spooler port with the monitor data of its kind: TCP data for Standard TCP/IP ports, the
/// address for WSD/IPP ports.
/// </summary>
public class DetailedPortInfo
{
    public PORT_INFO_2 PortInfo { get; init; }
    public PORT_DATA_1? PortDataTcp { get; init; }
    public WsdPortData? PortDataWsd { get; init; }
}

public readonly record struct WsdPortData(string DeviceOrServiceUrl);
