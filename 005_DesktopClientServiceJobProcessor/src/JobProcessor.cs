/*
 * Holds the job parser, exposed through Parser, together with a processor manager reference; the
 * container supplies both and keeps one shared instance.
 */
using DesktopClient.Service.JobProcessor.JobParser;

namespace DesktopClient.Service.JobProcessor;

public class JobProcessor
{
    private readonly IJobProcessorManager _jobProcessorConfigManager;

    public IJobParser Parser { get; }

    public JobProcessor(IJobParser jobParser, IJobProcessorManager jobProcessorConfigManager)
    {
        Parser = jobParser;
        _jobProcessorConfigManager = jobProcessorConfigManager;
    }
}
