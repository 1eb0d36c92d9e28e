/*
 * Describes a job as the library reports it through the manager's callback; only the path, name,
 * host, printer name, user, size and release options reach the job receiver.
 */
namespace DesktopClient.Service.JobProcessor.Models;

public class CreateJob
{
    public int PrinterId { get; set; }
    public string? PrinterName { get; set; }
    public string? FilePath { get; set; }
    public string? FileName { get; set; }
    public string? Name { get; set; }
    public string? UserName { get; set; }
    public string? Hostname { get; set; }
    public string? IpAddress { get; set; }
    public string? DocumentFormat { get; set; }
    public long Size { get; set; }
    public int? ProjectId { get; set; }
    public ReleaseOptions? ReleaseOptions { get; set; }
}
