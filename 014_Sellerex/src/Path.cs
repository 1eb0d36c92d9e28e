using Microsoft.Extensions.Logging;

namespace Sellerex;

public static class Path
{
    /// <summary>
    /// A fresh, unguessable path in the temp folder; the file is not created. Kept short, as it also
    /// serves as a Unix domain socket path.
    /// </summary>
    public static string GetTemporarySafeFile()
    {
        return System.IO.Path.Combine(System.IO.Path.GetTempPath(), Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
    }

    public static void SafelyDeleteFile(string path, ILogger logger)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Deleting file failed. | Path={Path} | Error={Message}", path, ex.Message);
        }
    }
}
