using System.Runtime.InteropServices;
using Microsoft.Extensions.Configuration;

namespace DesktopClient.Shared.Utils;

/// <summary>
/// Folders of the application, branded by General:Brand read from appsettings.json and oem.ini
/// beside the executable.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Data folder shared by all users (the service's folder).
    /// </summary>
    public static string GetAppDataPath(string basePath)
    {
        var commonFolder = RuntimeInformation.IsOSPlatform(OSPlatform.OSX)
            ? DesktopClient.Interop.Mac.SystemApi.Utils.GetAppCommonDataFolder()
            : Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        return GetBrandedDirectory(commonFolder, ReadBrand(basePath));
    }

    /// <summary>
    /// Data folder of the current user.
    /// </summary>
    public static string GetUserDataPath(string basePath)
    {
        return GetBrandedDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), ReadBrand(basePath));
    }

    public static string GetBrandedDirectory(string baseFolder, string brand)
    {
        return Path.Combine(baseFolder, brand);
    }

    private static string ReadBrand(string basePath)
    {
        var configuration = new ConfigurationBuilder()
            .SetBasePath(basePath)
            .AddJsonFile("appsettings.json", optional: true)
            .AddIniFile("oem.ini", optional: true)
            .Build();

        return configuration["General:Brand"] ?? string.Empty;
    }
}
