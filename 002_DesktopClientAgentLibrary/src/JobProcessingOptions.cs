namespace DesktopClient.Agent.Library;

/// <summary>
/// This class is used for storing informations about 
/// <see cref="DesktopClient.Service.JobProcessor.JobProcessor"/> component
/// configuration. [Obsolated]
/// </summary>
public class JobProcessingOptions
{
    /// <summary>
    /// Gets or sets a value indicating whether the secure print job forwarding is enabled.
    /// </summary>
    public bool SecurePrintJobForwarding { get; set; }
    
    /// <summary>
    /// Gets or sets the LPR port number. Websocket job processor has this information
    /// in the ConfigurationOptions.
    /// </summary>
    public int LprPort { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether client spooling is enabled.
    /// </summary>
    public bool ClientSpooling { get; set; }

    /// <summary>
    /// Gets or sets the maximum job storage folder size.
    /// </summary>
    public int MaxJobStorageFolderSize { get; set; }

    /// <summary>
    /// Gets or sets the number of hours after which jobs are deleted.
    /// </summary>
    public int DeleteJobsAfter { get; set; }
}
