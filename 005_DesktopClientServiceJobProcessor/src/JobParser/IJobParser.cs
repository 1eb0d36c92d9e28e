/*
 * Interface for parsing a job file into JobInfo, either on its own or together with the path of
 * the metadata file the parse produced.
 */
using System.Threading;
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor.JobParser
{
    public interface IJobParser
    {
        JobInfo ParseJob(string jobFile, CancellationToken ct = default(CancellationToken));

        string ParseWithMetadata(string jobFile, out JobInfo jobInfo, CancellationToken ct = default(CancellationToken));
    }
}
