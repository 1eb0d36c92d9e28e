using System.Runtime.Versioning;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.Interop.Windows.Spooler;

[SupportedOSPlatform("windows")]
public class DriversApi : IDriversApi
{
    private const uint UploadSilently = 0x1;

    public IEnumerable<DRIVER_INFO_8> EnumPrinterDrivers() => WinSpool.EnumPrinterDrivers<DRIVER_INFO_8>();

    /// <summary>
    /// Puts the driver package into the driver store, then installs the model from it.
    /// </summary>
    public void InstallPrinterDriver(string infPath, string model)
    {
        var result = UploadPrinterDriverPackage(null, infPath, null, UploadSilently, IntPtr.Zero, out var storeInfPath);
        if (result != 0)
            throw Win32ExceptionFormatter.CreateException(result, nameof(UploadPrinterDriverPackage), infPath);

        result = InstallPrinterDriverFromPackage(null, storeInfPath, model, null, 0);
        if (result != 0)
            throw Win32ExceptionFormatter.CreateException(result, nameof(InstallPrinterDriverFromPackage), $"{storeInfPath} {model}");
    }
}
