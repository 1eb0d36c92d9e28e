namespace DesktopClient.Shared.RestApi.Models;

using System;
using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Represents the replication information of the site
/// </summary>
public class Replications
{
    /// <summary>
    /// Gets or sets the status of the site's replication
    /// </summary>
    [AllowNull]
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the status of the site's download
    /// </summary>
    [AllowNull]
    public string DownloadStatus { get; set; }

    /// <summary>
    /// Gets or sets the last successful download time
    /// </summary>
    public DateTime? LastDownloadedData { get; set; }

    /// <summary>
    /// Gets or sets the date of the last successful replication
    /// </summary>
    public object LastReplicatedData { get; set; }
}
