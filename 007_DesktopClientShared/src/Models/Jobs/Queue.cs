using System;

namespace DesktopClient.Shared.Models.Jobs;

/// <summary>
/// Local queue reference. IppServerUrl is null until it is assigned.
/// </summary>
public class Queue
{
    public string Name { get; set; }

    public Uri IppServerUrl { get; set; }
}
