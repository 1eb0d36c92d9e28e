namespace DesktopClient.Interop.Windows.Spooler;

public interface IPortsApi
{
    IEnumerable<DetailedPortInfo> EnumPorts();
    void AddLprPort(string portName, string hostAddress, string queue, uint portNumber);
    void DeletePort(string portName);
}
