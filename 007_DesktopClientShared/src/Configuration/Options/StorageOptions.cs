namespace DesktopClient.Shared.Configuration.Options;

/// <summary>
/// Folders of the application, filled in code; the log folders lie under the data folders.
/// </summary>
public class StorageOptions
{
    public string ExecutionApplicationFolder { get; set; } = string.Empty;
    public string UserApplicationFolder { get; set; } = string.Empty;
    public string DataApplicationFolder { get; set; } = string.Empty;
    public string ConfigurationFilePath { get; set; } = string.Empty;

    public string UserApplicationLogFolder => Path.Combine(UserApplicationFolder, "Logs");
    public string DataApplicationLogFolder => Path.Combine(DataApplicationFolder, "Logs");
}
