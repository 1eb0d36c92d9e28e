/*
 * Outcome of creating a job on the server, separating ordinary failure from unrecoverable failure.
 */
namespace DesktopClient.Service.Jobs.SpoolingJobs
{
    internal enum CreateJobOnServerResult
    {
        Success,
        Failed,
        FailedUnrecoverable,
    }
}
