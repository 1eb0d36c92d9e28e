/*
 * Interface for releasing a job described by JobReleaserParams.
 */
namespace DesktopClient.Service.JobProcessor.JobReleaser
{
    public interface IJobReleaserProxy
    {
		void ReleaseJob(JobReleaserParams releaserParams);
	}
}
