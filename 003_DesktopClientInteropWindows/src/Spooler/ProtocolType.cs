namespace DesktopClient.Interop.Windows.Spooler;

/// <summary>
/// Standard TCP/IP port protocol (PORT_DATA_1.dwProtocol).
/// </summary>
public enum ProtocolType : uint
{
    Raw = 1,
    Lpr = 2,
}
