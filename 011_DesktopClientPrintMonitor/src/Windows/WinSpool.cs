using System.Runtime.InteropServices;

namespace DesktopClient.PrintMonitor.Windows;

/// <summary>
/// The winspool.drv calls the job watcher makes.
/// </summary>
internal static class WinSpool
{
    public const uint PRINTER_ENUM_LOCAL = 2;
    public const uint PRINTER_ALL_ACCESS = 0x000F000C;
    public const uint PRINTER_CHANGE_JOB = 0x0000FF00;
    public const uint JOB_CONTROL_PAUSE = 1;
    public const uint JOB_CONTROL_RESUME = 2;
    public const uint JOB_CONTROL_DELETE = 5;

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_DEFAULTS
    {
        public IntPtr pDatatype;
        public IntPtr pDevMode;
        public uint DesiredAccess;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_INFO_5
    {
        public string pPrinterName;
        public string pPortName;
        public uint Attributes;
        public uint DeviceNotSelectedTimeout;
        public uint TransmissionRetryTimeout;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEMTIME
    {
        public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;

        public DateTime ToDateTime() => new(wYear, wMonth, wDay, wHour, wMinute, wSecond, wMilliseconds, DateTimeKind.Utc);
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct JOB_INFO_2
    {
        public uint JobId;
        public string pPrinterName;
        public string pMachineName;
        public string pUserName;
        public string pDocument;
        public string pNotifyName;
        public string pDatatype;
        public string pPrintProcessor;
        public string pParameters;
        public string pDriverName;
        public IntPtr pDevMode;
        public string pStatus;
        public IntPtr pSecurityDescriptor;
        public JOB_STATUS_DISPLAY Status;
        public uint Priority;
        public uint Position;
        public uint StartTime;
        public uint UntilTime;
        public uint TotalPages;
        public uint Size;
        public SYSTEMTIME Submitted;
        public uint Time;
        public uint PagesPrinted;
    }

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, ref PRINTER_DEFAULTS pDefault);

    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool ClosePrinter(IntPtr hPrinter);

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPrinters(uint flags, string name, uint level, IntPtr pPrinterEnum, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumJobs(IntPtr hPrinter, uint firstJob, uint noJobs, uint level, IntPtr pJob, uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    [DllImport("winspool.drv", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool SetJob(IntPtr hPrinter, uint jobId, uint level, IntPtr pJob, uint command);

    [DllImport("winspool.drv", SetLastError = true)]
    public static extern IntPtr FindFirstPrinterChangeNotification(IntPtr hPrinter, uint fdwFilter, uint fdwOptions, IntPtr pPrinterNotifyOptions);

    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool FindNextPrinterChangeNotification(IntPtr hChange, out uint pdwChange, IntPtr pPrinterNotifyOptions, IntPtr ppPrinterNotifyInfo);

    [DllImport("winspool.drv", SetLastError = true)]
    public static extern bool FindClosePrinterChangeNotification(IntPtr hChange);

    public static List<PRINTER_INFO_5> EnumLocalPrinters() =>
        Enumerate<PRINTER_INFO_5>((IntPtr buffer, uint size, out uint needed, out uint returned) =>
            EnumPrinters(PRINTER_ENUM_LOCAL, null, 5, buffer, size, out needed, out returned));

    public static List<JOB_INFO_2> EnumJobs(IntPtr hPrinter) =>
        Enumerate<JOB_INFO_2>((IntPtr buffer, uint size, out uint needed, out uint returned) =>
            EnumJobs(hPrinter, 0, uint.MaxValue, 2, buffer, size, out needed, out returned));

    private delegate bool EnumCall(IntPtr buffer, uint size, out uint needed, out uint returned);

    /// <summary>
    /// Asks for the size first, then reads the structures; an empty list when the call fails.
    /// </summary>
    private static List<T> Enumerate<T>(EnumCall call) where T : struct
    {
        call(IntPtr.Zero, 0, out var needed, out _);
        if (needed == 0)
        {
            return [];
        }

        var buffer = Marshal.AllocHGlobal((int)needed);
        try
        {
            if (!call(buffer, needed, out _, out var returned))
            {
                return [];
            }

            return Enumerable.Range(0, (int)returned)
                .Select(i => Marshal.PtrToStructure<T>(buffer + i * Marshal.SizeOf<T>()))
                .ToList();
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }
}
