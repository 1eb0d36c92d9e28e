using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.Interop.Windows.Spooler;

[SupportedOSPlatform("windows")]
public class PortsApi : IPortsApi
{
    private const string TcpMonitor = "Standard TCP/IP Port";
    private const string WsdMonitor = "WSD Port";

    public IEnumerable<DetailedPortInfo> EnumPorts()
    {
        return WinSpool.EnumPorts<PORT_INFO_2>()
            .Select(port => new DetailedPortInfo
            {
                PortInfo = port,
                PortDataTcp = port.pMonitorName == TcpMonitor ? TryGetTcpData(port.pPortName) : null,
                PortDataWsd = port.pMonitorName == WsdMonitor ? TryGetWsdData(port.pPortName) : null,
            })
            .ToList();
    }

    public void AddLprPort(string portName, string hostAddress, string queue, uint portNumber)
    {
        var portData = new PORT_DATA_1
        {
            sztPortName = portName,
            dwVersion = 1,
            dwProtocol = (uint)ProtocolType.Lpr,
            cbSize = (uint)Marshal.SizeOf<PORT_DATA_1>(),
            sztHostAddress = hostAddress,
            sztQueue = queue,
            Reserved = new byte[540],
            dwPortNumber = portNumber,
        };
        XcvMonitor.CallXcvData(TcpMonitor, "AddPort", XcvMonitor.ToBytes(portData));
    }

    public void DeletePort(string portName)
    {
        var port = EnumPorts().FirstOrDefault(p => p.PortInfo.pPortName == portName)
            ?? throw new InvalidOperationException($"Port not found. | Port={portName}");

        if (port.PortInfo.pMonitorName == TcpMonitor)
        {
            var data = new DELETE_PORT_DATA_1 { psztPortName = portName, psztName = string.Empty, dwVersion = 1 };
            XcvMonitor.CallXcvData(TcpMonitor, "DeletePort", XcvMonitor.ToBytes(data));
            return;
        }

        XcvMonitor.CallXcvData(port.PortInfo.pMonitorName, "DeletePort", System.Text.Encoding.Unicode.GetBytes(portName + "\0"));
    }

    private static PORT_DATA_1? TryGetTcpData(string portName)
    {
        try
        {
            var input = XcvMonitor.ToBytes(new CONFIG_INFO_DATA_1 { Reserved = new byte[128], dwVersion = 1 });
            var output = XcvMonitor.CallPortXcvData(portName, "GetConfigInfo", input, Marshal.SizeOf<PORT_DATA_1>());
            return XcvMonitor.FromBytes<PORT_DATA_1>(output);
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static WsdPortData? TryGetWsdData(string portName)
    {
        try
        {
            var output = XcvMonitor.CallPortXcvData(portName, "DeviceOrServiceUrl", null, 4096);
            var url = System.Text.Encoding.Unicode.GetString(output).Split('\0')[0];
            return string.IsNullOrEmpty(url) ? null : new WsdPortData(url);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
