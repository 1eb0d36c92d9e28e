/*
 * Contract that returns the spool jobs belonging to the caller.
 */
using DesktopClient.Shared.Models.Jobs;

namespace DesktopClient.Shared.Services;

public interface IJobService
{
    IEnumerable<SpoolJob> GetMyJobs();
}
