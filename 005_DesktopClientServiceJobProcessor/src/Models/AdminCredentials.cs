namespace DesktopClient.Service.JobProcessor.Models;

/// <summary>
/// Both values can be set only during initialisation.
/// </summary>
public class AdminCredentials
{
    /// <summary>
    /// Username
    /// </summary>
    public string UserName { get; init; }
    
    /// <summary>
    /// Plain Text Password
    /// </summary>
    public string Password { get; init; }
}
