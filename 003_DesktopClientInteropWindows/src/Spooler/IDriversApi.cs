using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.Interop.Windows.Spooler;

public interface IDriversApi
{
    IEnumerable<DRIVER_INFO_8> EnumPrinterDrivers();
    void InstallPrinterDriver(string infPath, string model);
}
