/*
 * Outcome of sending a job: success, or failure followed by deletion or by a retry.
 */
namespace DesktopClient.Service.Jobs.SpoolingJobs
{
    internal enum SendResult
    {
        Success,
        FailedDeleted,
        FailedRetry
    }
}
