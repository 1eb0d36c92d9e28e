/*
 * Forwards a release request to JobProcessorCaller and throws through EnsureSuccessResult on an
 * error result code.
 */
namespace DesktopClient.Service.JobProcessor.JobReleaser;

internal class JobReleaserProxy : IJobReleaserProxy
{
    public void ReleaseJob(JobReleaserParams releaserParams)
    {
        JobProcessorCaller.ReleaseJob(releaserParams).EnsureSuccessResult();
    }
}
