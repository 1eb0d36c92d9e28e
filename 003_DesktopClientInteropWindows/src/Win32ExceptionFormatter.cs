using System.ComponentModel;

namespace DesktopClient.Interop.Windows;

public static class Win32ExceptionFormatter
{
    /// <summary>
    /// Builds a Win32Exception naming the failed function, the error code with its system message and
    /// optional details.
    /// </summary>
    public static Exception CreateException(int win32Error, string function, string? details = null)
    {
        var message = $"{function} failed. | Error={win32Error} | Message={new Win32Exception(win32Error).Message}";
        if (details is not null)
            message += $" | Details={details}";

        return new Win32Exception(win32Error, message);
    }
}
