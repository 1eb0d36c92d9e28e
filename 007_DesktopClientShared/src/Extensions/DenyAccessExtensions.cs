using DesktopClient.Shared.RestApi.Models.Accounts;

namespace DesktopClient.Shared.Extensions;

public static class DenyAccessExtensions
{
    public static bool DenyPrint(this DenyAccess access)
    {
        return access.HasFlag(DenyAccess.Print);
    }

    public static bool DenyPrintMono(this DenyAccess access)
    {
        return access.HasFlag(DenyAccess.PrintMono);
    }

    public static bool DenyPrintColor(this DenyAccess access)
    {
        return access.HasFlag(DenyAccess.PrintColor);
    }

    /// <summary>
    /// True if any one of the three deny flags is set.
    /// </summary>
    public static bool DenyAnyPrint(this DenyAccess access)
    {
        return access.DenyPrint() || access.DenyPrintMono() || access.DenyPrintColor();
    }
}
