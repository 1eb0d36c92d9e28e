// Stands in for the NuGet package Vanara.PInvoke.Printing (not served here): the WinSpool functions,
// structures, enums and SafeHPRINTER that DesktopClient.Interop.Windows, PrinterDriverCore and the print
// monitor call, as P/Invoke into winspool.drv.
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Vanara.PInvoke;

public static class WinSpool
{
    private const string Lib = "winspool.drv";

    [Flags]
    public enum PRINTER_ENUM : uint
    {
        PRINTER_ENUM_LOCAL = 0x2,
        PRINTER_ENUM_CONNECTIONS = 0x4,
    }

    [Flags]
    public enum PRINTER_ATTRIBUTE : uint
    {
        PRINTER_ATTRIBUTE_QUEUED = 0x1,
        PRINTER_ATTRIBUTE_DIRECT = 0x2,
        PRINTER_ATTRIBUTE_DEFAULT = 0x4,
        PRINTER_ATTRIBUTE_SHARED = 0x8,
        PRINTER_ATTRIBUTE_NETWORK = 0x10,
        PRINTER_ATTRIBUTE_HIDDEN = 0x20,
        PRINTER_ATTRIBUTE_LOCAL = 0x40,
        PRINTER_ATTRIBUTE_ENABLE_DEVQ = 0x80,
        PRINTER_ATTRIBUTE_KEEPPRINTEDJOBS = 0x100,
        PRINTER_ATTRIBUTE_DO_COMPLETE_FIRST = 0x200,
        PRINTER_ATTRIBUTE_WORK_OFFLINE = 0x400,
        PRINTER_ATTRIBUTE_ENABLE_BIDI = 0x800,
        PRINTER_ATTRIBUTE_RAW_ONLY = 0x1000,
        PRINTER_ATTRIBUTE_PUBLISHED = 0x2000,
    }

    [Flags]
    public enum PRINTER_CHANGE : uint
    {
        PRINTER_CHANGE_JOB = 0x0000FF00,
    }

    public enum JOB_CONTROL : uint
    {
        JOB_CONTROL_PAUSE = 1,
        JOB_CONTROL_RESUME = 2,
        JOB_CONTROL_DELETE = 5,
    }

    [Flags]
    public enum JOB_STATUS : uint
    {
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
        public JOB_STATUS Status;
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

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_INFO_2
    {
        public string pServerName;
        public string pPrinterName;
        public string pShareName;
        public string pPortName;
        public string pDriverName;
        public string? pComment;
        public string pLocation;
        public IntPtr pDevMode;
        public string pSepFile;
        public string pPrintProcessor;
        public string pDatatype;
        public string pParameters;
        public IntPtr pSecurityDescriptor;
        public PRINTER_ATTRIBUTE Attributes;
        public uint Priority;
        public uint DefaultPriority;
        public uint StartTime;
        public uint UntilTime;
        public uint Status;
        public uint cJobs;
        public uint AveragePPM;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_INFO_5
    {
        public string pPrinterName;
        public string pPortName;
        public PRINTER_ATTRIBUTE Attributes;
        public uint DeviceNotSelectedTimeout;
        public uint TransmissionRetryTimeout;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PRINTER_DEFAULTS
    {
        public string pDatatype;
        public IntPtr pDevMode;
        public ACCESS_MASK DesiredAccess;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DRIVER_INFO_8
    {
        public uint cVersion;
        public string pName;
        public string pEnvironment;
        public string pDriverPath;
        public string pDataFile;
        public string pConfigFile;
        public string pHelpFile;
        public IntPtr pDependentFiles;
        public string pMonitorName;
        public string pDefaultDataType;
        public IntPtr pszzPreviousNames;
        public long ftDriverDate;
        public ulong dwlDriverVersion;
        public string pszMfgName;
        public string pszOEMUrl;
        public string pszHardwareID;
        public string pszProvider;
        public string pszPrintProcessor;
        public string pszVendorSetup;
        public IntPtr pszzColorProfiles;
        public string pszInfPath;
        public uint dwPrinterDriverAttributes;
        public IntPtr pszzCoreDriverDependencies;
        public long ftMinInboxDriverVerDate;
        public ulong dwlMinInboxDriverVerVersion;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PORT_INFO_2
    {
        public string pPortName;
        public string pMonitorName;
        public string pDescription;
        public uint fPortType;
        public uint Reserved;
    }

    /// <summary>Standard TCP/IP port monitor data (XcvData "AddPort" input, "GetConfigInfo" output).</summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct PORT_DATA_1
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string sztPortName;
        public uint dwVersion;
        public uint dwProtocol;
        public uint cbSize;
        public uint dwReserved;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 49)] public string sztHostAddress;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string sztSNMPCommunity;
        public uint dwDoubleSpool;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)] public string sztQueue;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string sztIPAddress;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 540)] public byte[] Reserved;
        public uint dwPortNumber;
        public uint dwSNMPEnabled;
        public uint dwSNMPDevIndex;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DELETE_PORT_DATA_1
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string psztPortName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 49)] public string psztName;
        public uint dwVersion;
        public uint dwReserved;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CONFIG_INFO_DATA_1
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 128)] public byte[] Reserved;
        public uint dwVersion;
    }

    public class SafeHPRINTER : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHPRINTER() : base(true)
        {
        }

        protected override bool ReleaseHandle() => ClosePrinter(handle);
    }

    public class SafeHPRINTERCHANGENOTIFICATION : SafeHandleZeroOrMinusOneIsInvalid
    {
        public SafeHPRINTERCHANGENOTIFICATION() : base(true)
        {
        }

        protected override bool ReleaseHandle() => FindClosePrinterChangeNotification(handle);
    }

    public static IEnumerable<T> EnumPrinters<T>(PRINTER_ENUM flags) where T : struct
    {
        var level = LevelOf<T>();
        return Enumerate<T>((IntPtr buffer, uint size, out uint needed, out uint returned) =>
            EnumPrintersW(flags, null, level, buffer, size, out needed, out returned));
    }

    public static IEnumerable<T> EnumJobs<T>(SafeHPRINTER hPrinter, uint FirstJob = 0, uint NoJobs = uint.MaxValue) where T : struct
    {
        var level = LevelOf<T>();
        return Enumerate<T>((IntPtr buffer, uint size, out uint needed, out uint returned) =>
            EnumJobsW(hPrinter, FirstJob, NoJobs, level, buffer, size, out needed, out returned));
    }

    public static IEnumerable<T> EnumPorts<T>(string? pName = null) where T : struct
    {
        var level = LevelOf<T>();
        return Enumerate<T>((IntPtr buffer, uint size, out uint needed, out uint returned) =>
            EnumPortsW(pName, level, buffer, size, out needed, out returned));
    }

    public static IEnumerable<T> EnumPrinterDrivers<T>(string? pName = null, string? pEnvironment = null) where T : struct
    {
        var level = LevelOf<T>();
        return Enumerate<T>((IntPtr buffer, uint size, out uint needed, out uint returned) =>
            EnumPrinterDriversW(pName, pEnvironment, level, buffer, size, out needed, out returned));
    }

    public static bool OpenPrinter(string pPrinterName, out SafeHPRINTER phPrinter, PRINTER_DEFAULTS pDefault)
        => OpenPrinterW(pPrinterName, out phPrinter, ref pDefault);

    public static T GetPrinter<T>(SafeHPRINTER hPrinter) where T : struct
    {
        var level = LevelOf<T>();
        GetPrinterW(hPrinter, level, IntPtr.Zero, 0, out var needed);
        var buffer = Marshal.AllocHGlobal((int)needed);
        try
        {
            if (!GetPrinterW(hPrinter, level, buffer, needed, out _))
                throw new System.ComponentModel.Win32Exception();
            return Marshal.PtrToStructure<T>(buffer);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    public static bool SetPrinter<T>(SafeHPRINTER hPrinter, ref T pPrinter) where T : struct
    {
        var buffer = Marshal.AllocHGlobal(Marshal.SizeOf<T>());
        try
        {
            Marshal.StructureToPtr(pPrinter, buffer, false);
            var result = SetPrinterW(hPrinter, LevelOf<T>(), buffer, 0);
            Marshal.DestroyStructure<T>(buffer);
            return result;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>Sends a command to a port monitor or port opened as ",XcvMonitor name" / ",XcvPort name".</summary>
    public static bool XcvData(SafeHPRINTER hXcv, string pszDataName, byte[]? pInputData, byte[]? pOutputData,
        out uint pcbOutputNeeded, out uint pdwStatus)
        => XcvDataW(hXcv, pszDataName, pInputData, (uint)(pInputData?.Length ?? 0), pOutputData,
            (uint)(pOutputData?.Length ?? 0), out pcbOutputNeeded, out pdwStatus);

    public static int UploadPrinterDriverPackage(string? pszServer, string pszInfPath, string? pszEnvironment,
        uint dwFlags, IntPtr hwnd, out string pszDestInfPath)
    {
        var size = 260u;
        var buffer = new char[size];
        var hr = UploadPrinterDriverPackageW(pszServer, pszInfPath, pszEnvironment, dwFlags, hwnd, buffer, ref size);
        pszDestInfPath = new string(buffer).Split('\0')[0];
        return hr;
    }

    public static int InstallPrinterDriverFromPackage(string? pszServer, string pszInfPath, string pszDriverName,
        string? pszEnvironment, uint dwFlags)
        => InstallPrinterDriverFromPackageW(pszServer, pszInfPath, pszDriverName, pszEnvironment, dwFlags);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "AddPrinterW")]
    public static extern SafeHPRINTER AddPrinter(string? pName, uint Level, ref PRINTER_INFO_2 pPrinter);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool DeletePrinter(SafeHPRINTER hPrinter);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "SetJobW")]
    public static extern bool SetJob(SafeHPRINTER hPrinter, uint JobId, uint Level, IntPtr pJob, JOB_CONTROL Command);

    [DllImport(Lib, SetLastError = true)]
    public static extern SafeHPRINTERCHANGENOTIFICATION FindFirstPrinterChangeNotification(SafeHPRINTER hPrinter,
        PRINTER_CHANGE fdwFilter, uint fdwOptions = 0, IntPtr pPrinterNotifyOptions = default);

    [DllImport(Lib, SetLastError = true)]
    public static extern bool FindNextPrinterChangeNotification(SafeHPRINTERCHANGENOTIFICATION hChange,
        out PRINTER_CHANGE pdwChange, IntPtr pPrinterNotifyOptions = default, IntPtr ppPrinterNotifyInfo = default);

    private delegate bool EnumCall(IntPtr buffer, uint size, out uint needed, out uint returned);

    private static IEnumerable<T> Enumerate<T>(EnumCall call) where T : struct
    {
        call(IntPtr.Zero, 0, out var needed, out _);
        if (needed == 0)
            return [];

        var buffer = Marshal.AllocHGlobal((int)needed);
        try
        {
            if (!call(buffer, needed, out _, out var returned))
                throw new System.ComponentModel.Win32Exception();

            var size = Marshal.SizeOf<T>();
            var result = new T[returned];
            for (var i = 0; i < returned; i++)
                result[i] = Marshal.PtrToStructure<T>(buffer + i * size);
            return result;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    private static uint LevelOf<T>() => typeof(T).Name switch
    {
        nameof(PRINTER_INFO_2) or nameof(PORT_INFO_2) or nameof(JOB_INFO_2) => 2,
        nameof(PRINTER_INFO_5) => 5,
        nameof(DRIVER_INFO_8) => 8,
        var name => throw new NotSupportedException(name),
    };

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPrintersW(PRINTER_ENUM Flags, string? Name, uint Level, IntPtr pPrinterEnum,
        uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumJobsW(SafeHPRINTER hPrinter, uint FirstJob, uint NoJobs, uint Level, IntPtr pJob,
        uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPortsW(string? pName, uint Level, IntPtr pPorts, uint cbBuf, out uint pcbNeeded,
        out uint pcReturned);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool EnumPrinterDriversW(string? pName, string? pEnvironment, uint Level, IntPtr pDriverInfo,
        uint cbBuf, out uint pcbNeeded, out uint pcReturned);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool OpenPrinterW(string pPrinterName, out SafeHPRINTER phPrinter, ref PRINTER_DEFAULTS pDefault);

    [DllImport(Lib, SetLastError = true)]
    private static extern bool ClosePrinter(IntPtr hPrinter);

    [DllImport(Lib, SetLastError = true)]
    private static extern bool FindClosePrinterChangeNotification(IntPtr hChange);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool GetPrinterW(SafeHPRINTER hPrinter, uint Level, IntPtr pPrinter, uint cbBuf, out uint pcbNeeded);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SetPrinterW(SafeHPRINTER hPrinter, uint Level, IntPtr pPrinter, uint Command);

    [DllImport(Lib, CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool XcvDataW(SafeHPRINTER hXcv, string pszDataName, byte[]? pInputData, uint cbInputData,
        byte[]? pOutputData, uint cbOutputData, out uint pcbOutputNeeded, out uint pdwStatus);

    [DllImport(Lib, CharSet = CharSet.Unicode)]
    private static extern int UploadPrinterDriverPackageW(string? pszServer, string pszInfPath, string? pszEnvironment,
        uint dwFlags, IntPtr hwnd, [Out] char[] pszDestInfPath, ref uint pcchDestInfPath);

    [DllImport(Lib, CharSet = CharSet.Unicode)]
    private static extern int InstallPrinterDriverFromPackageW(string? pszServer, string pszInfPath, string pszDriverName,
        string? pszEnvironment, uint dwFlags);
}
