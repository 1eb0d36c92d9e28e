/*
 * Turns the calling thread's last Win32 error into trimmed text via Vanara, falling back to the
 * HRESULT code number if formatting throws.
 */
using System.Runtime.Versioning;
using Vanara.PInvoke;

namespace DesktopClient.PrintMonitor.Windows;

[SupportedOSPlatform("windows")]
internal static class Utils
{
    public static string LastError()
    {
        var err = Kernel32.GetLastError();

        try
        {
            return err.ToString().Trim();
        }
        catch
        {
            return err.ToHRESULT().Code.ToString();
        }
    }
}
