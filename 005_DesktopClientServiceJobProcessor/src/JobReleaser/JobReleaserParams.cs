/*
 * Holds the inputs for releasing a stored job: the job file path, a modifier bundle of untyped
 * release options, watermarks, PJL actions and brand data, and the sender parameters.
 */
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor.JobReleaser;

public class JobModifier
{
    public object ReleaseOptions { get; init; }
    public object[] Watermarks { get; init; }
    public object[] PjlActions { get; init; }
    public object OriginalBrand { get; init; }
}

public class JobReleaserParams
{
    public string JobFilePath { get; init; }
    public JobModifier JobModifier { get; init; }
    public JobSenderParams JobSender { get; init; }
}
