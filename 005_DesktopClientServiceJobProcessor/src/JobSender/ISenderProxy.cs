/*
 * Interface for sending a job described by JobSenderParams.
 */
namespace DesktopClient.Service.JobProcessor.JobSender
{
    public interface ISenderProxy
    {
		void SendJob(JobSenderParams sendingParams);
	}
}
