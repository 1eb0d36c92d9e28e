using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace DesktopClient.Interop.Mac.SystemApi;

[SupportedOSPlatform("macos")]
public static partial class Utils
{
    private const string SystemConfiguration = "/System/Library/Frameworks/SystemConfiguration.framework/SystemConfiguration";
    private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";
    private const uint KCFStringEncodingUtf8 = 0x08000100;

    /// <summary>
    /// Short name of the user logged in at the console (not the process user); "loginwindow" when
    /// nobody is logged in, empty when the console has no user at all.
    /// </summary>
    public static string GetCurrentUser()
    {
        var cfUser = SCDynamicStoreCopyConsoleUser(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        if (cfUser == IntPtr.Zero)
            return string.Empty;

        try
        {
            var buffer = new byte[256];
            return CFStringGetCString(cfUser, buffer, buffer.Length, KCFStringEncodingUtf8)
                ? System.Text.Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0))
                : string.Empty;
        }
        finally
        {
            CFRelease(cfUser);
        }
    }

    /// <summary>
    /// Machine-wide application data root (the local-domain Application Support folder).
    /// </summary>
    public static string GetAppCommonDataFolder() => "/Library/Application Support";

    [LibraryImport(SystemConfiguration)]
    private static partial IntPtr SCDynamicStoreCopyConsoleUser(IntPtr store, IntPtr uid, IntPtr gid);

    [LibraryImport(CoreFoundation)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static partial bool CFStringGetCString(IntPtr theString, [Out] byte[] buffer, int bufferSize, uint encoding);

    [LibraryImport(CoreFoundation)]
    private static partial void CFRelease(IntPtr cf);
}
