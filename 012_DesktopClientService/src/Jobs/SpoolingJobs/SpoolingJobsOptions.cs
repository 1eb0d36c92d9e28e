/*
 * Options for job spooling. JobManagerProvider and JobManager watch them through IOptionsMonitor,
 * and a change of Mode switches the active job manager.
 */
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models;

namespace DesktopClient.Service.Jobs.SpoolingJobs;

internal class SpoolingJobsOptions {
    public JobSpoolingMode Mode { get; set; } = JobSpoolingMode.SendAfterSpooling;
    public int MaxSizeOfJobsInMB { get; set; } = 1000;
    public int DeleteJobsAfterDays { get; set; } = 7;
    public bool AppendDomainNameToUsername { get; set; }
    public SecurityMode SecurityMode { get; set; }
}
