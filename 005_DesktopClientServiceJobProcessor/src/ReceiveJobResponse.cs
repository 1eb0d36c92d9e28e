/*
 * Result of ReceiveJob, returned through the manager's create-job callback.
 */
namespace DesktopClient.Service.JobProcessor;

public record ReceiveJobResponse(long JobId);
