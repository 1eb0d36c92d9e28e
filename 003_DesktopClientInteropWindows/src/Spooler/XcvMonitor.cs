using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Vanara.PInvoke;
using static Vanara.PInvoke.WinSpool;

namespace DesktopClient.Interop.Windows.Spooler;

/// <summary>
/// Calls XcvData on a port monitor (",XcvMonitor name") or on a port (",XcvPort name").
/// </summary>
[SupportedOSPlatform("windows")]
public static class XcvMonitor
{
    private const uint ServerAccessAdminister = 0x1;

    public static void CallXcvData(string monitorName, string command, byte[] input)
        => Call($",XcvMonitor {monitorName}", command, input, null);

    internal static byte[] CallPortXcvData(string portName, string command, byte[]? input, int outputSize)
    {
        var output = new byte[outputSize];
        var written = Call($",XcvPort {portName}", command, input, output);
        return output[..(int)Math.Min(written, (uint)outputSize)];
    }

    private static uint Call(string xcvName, string command, byte[]? input, byte[]? output)
    {
        var defaults = new PRINTER_DEFAULTS { DesiredAccess = (ACCESS_MASK)ServerAccessAdminister };
        if (!WinSpool.OpenPrinter(xcvName, out var hXcv, defaults))
            throw Win32ExceptionFormatter.CreateException(Marshal.GetLastWin32Error(), nameof(WinSpool.OpenPrinter), xcvName);

        using (hXcv)
        {
            if (!XcvData(hXcv, command, input, output, out var needed, out var status))
                throw Win32ExceptionFormatter.CreateException(Marshal.GetLastWin32Error(), nameof(XcvData), $"{xcvName} {command}");
            if (status != 0)
                throw Win32ExceptionFormatter.CreateException((int)status, nameof(XcvData), $"{xcvName} {command}");

            return needed;
        }
    }

    internal static byte[] ToBytes<T>(T value) where T : struct
    {
        var bytes = new byte[Marshal.SizeOf<T>()];
        var buffer = Marshal.AllocHGlobal(bytes.Length);
        try
        {
            Marshal.StructureToPtr(value, buffer, false);
            Marshal.Copy(buffer, bytes, 0, bytes.Length);
            return bytes;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    internal static T FromBytes<T>(byte[] bytes) where T : struct
    {
        var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
        try
        {
            return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
        }
        finally
        {
            handle.Free();
        }
    }
}
