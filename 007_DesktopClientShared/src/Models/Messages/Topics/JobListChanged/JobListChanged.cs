using System.Collections.Generic;
using DesktopClient.Shared.Models.Messages.Topics.JobStateChanged;

namespace DesktopClient.Shared.Models.Messages.Topics.JobListChanged;

/// <summary>
/// Payload of "jobList.change". It batches state changes for one user.
/// </summary>
public class JobListChanged
{
    public int UserId { get; init; }
    public IEnumerable<JobStateChanged.JobStateChanged> JobsStateChange { get ; init; }
}
