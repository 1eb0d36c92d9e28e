/*
 * Parses job files through the native library and reads the JSON it writes. ParseWithMetadata
 * holds a lock, asks native ParseJob for a metadata file path, reads that file's jobInfo section
 * into JobInfo and returns the path. ParseJob calls it and then deletes the metadata file.
 */
using System.IO;
using System.Threading;
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Service.JobProcessor.JobParser
{
    public class JobParser : IJobParser
    {
        /// <summary>
        /// Lock for this instance only, so native parse calls made through one parser run one at a
        /// time.
        /// </summary>
        private readonly object _lock = new object();


        public JobParser()
        {
        }

        public JobInfo ParseJob(string jobFile, CancellationToken ct = default(CancellationToken))
        {
            JobInfo jobInfo;
            // If ParseWithMetadata throws, no path comes back and nothing is deleted.
            File.Delete(ParseWithMetadata(jobFile, out jobInfo, ct));
            return jobInfo;
        }

        public string ParseWithMetadata(string jobFile, out JobInfo jobInfo, CancellationToken ct = default(CancellationToken))
        {
            lock (_lock)
            {
                // Cancellation is checked only here, before the native call; once parsing starts,
                // it runs to completion.
                ct.ThrowIfCancellationRequested();

                var response = JobProcessorCaller.ParseJob(jobFile);
                response.EnsureSuccessResult();

                dynamic infoFile = JsonConvert.DeserializeObject<object>(File.ReadAllText((string)response.Data.metadataFilePath));
                // Round trip: the dynamic jobInfo node is serialized back to JSON and then
                // deserialized as JobInfo.
                jobInfo = JsonConvert.DeserializeObject<JobInfo>(JsonConvert.SerializeObject(infoFile.jobInfo));

                return response.Data.metadataFilePath;
            }
        }
    }
}
