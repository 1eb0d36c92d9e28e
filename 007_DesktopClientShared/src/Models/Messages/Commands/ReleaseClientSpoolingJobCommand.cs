using DesktopClient.Service.JobProcessor.Models;
using System.Collections.Generic;

namespace DesktopClient.Shared.Models.Messages.Commands;

/// <summary>
/// Params payload for the release command. Job, Printer and Queue are deserialized as the nested
/// objects of the same names.
/// </summary>
public class ReleaseClientSpoolingJobCommandParams
{
    public Job Job { get; init; }
    public Printer Printer { get; init; }
    public Queue Queue { get; init; }
}

/// <summary>
/// Release-command job. It is separate from the state-change Job of the same name in another
/// namespace.
/// </summary>
public class Job
{
    public int Id { get; init; }

    /// <summary>
    /// List of pre-configured PJL Actions.
    /// </summary>
    public object[] PjlActions { get; init; }

    /// <summary>
    /// IPP operation attribute groups.
    /// </summary>
    public object[] IppOperationAttributes { get; init; }

    /// <summary>
    /// The only settable member, so it can be replaced after deserialization.
    /// </summary>
    public object ReleaseOptions { get; set; }

    public string Uuid { get; init; }
    /// <summary>
    /// Watermark actions on each page.
    /// </summary>
    public object[] Watermarks { get; init; }

    /// <summary>
    /// Indicates print-release action should create a new copy or use existing uploaded job data.
    /// </summary>
    public bool? KeepForReprint { get; init; }
}

/// <summary>
/// Target printer. Both Ip with Port and IppUrl are carried, and which one is used is decided
/// elsewhere.
/// </summary>
public class Printer
{
    public string Ip { get; init; }
    public string IppUrl { get; init; }
    public int Port { get; init; }
    public object OriginalBrand { get; init; }
    public AdminCredentials AdminCredentials { get; init; }
}

/// <summary>
/// Protocol is deserialized into PrintingProtocol.
/// </summary>
public class Queue
{
    public string Name { get; init; }
    public bool Private { get; init; }
    public PrintingProtocol Protocol { get; init; }
}
