/*
 * Passes send parameters to JobProcessorCaller.SendJob and throws through EnsureSuccessResult on
 * an error result code.
 */
namespace DesktopClient.Service.JobProcessor.JobSender;

internal class SenderProxy : ISenderProxy
{
    public void SendJob(JobSenderParams sendingParams)
    {
        JobProcessorCaller.SendJob(sendingParams).EnsureSuccessResult();
    }
}
