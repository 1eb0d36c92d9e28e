/*
 * Persists print jobs as flat files in a Jobs folder under the configured data application folder.
 * A spool job is a raw .prn file plus a sibling JSON metadata file named after it, while a local
 * job is only a JSON metadata file. Both kinds are keyed by the job's Uuid, so the path helpers
 * rebuild every filename from it. CreateJob moves the incoming raw file into the folder and then
 * writes its metadata, the Get methods read metadata back, and DeleteJob removes files and, for
 * spool jobs, also cancels the server copy through the print server REST client.
 */
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Service.Jobs.Storage;

/// <summary>
/// Saves jobs as files. Saving them as DB didn't prove as a good option cause
/// it was slow during creation and deletion and it needed external SQL database
/// (sqlite is external as well).
/// 
/// File format:
/// {LocalId}.prn - raw job file
/// {LocalId}.prn.MDC.json - JSON of spool job
/// {LocalId}.MDC.local.json - JSON of local job (for client spooling)
/// </summary>
internal class JobStorage
{
    private static readonly string MetadataSpoolJobExtension = ".MDC.json";
    private static readonly string MetadataLocalJobExtension = ".MDC.local.json";

    private readonly ILogger _logger;
    private readonly StorageOptions _options;
    private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;

    /// <summary>
    /// Shared by reads and by spool job creation, so properties marked as ignored are still written
    /// to and restored from metadata.
    /// </summary>
    private readonly JsonSerializerSettings _jsonSerializerSettings = new()
    {
        ContractResolver = new IncludingIgnoredAttributeContractResolver()
    };

    private string JobsFolder => Path.Combine(_options.DataApplicationFolder, "Jobs");

    public JobStorage(ILogger<JobStorage> logger, IOptions<StorageOptions> options, RestClientApiV3PrintServer restClientApiV3PrintServer)
    {
        _logger = logger;
        _options = options.Value;
        _restClientApiV3PrintServer = restClientApiV3PrintServer;

        // Created up front so later file moves and writes into the folder do not fail on a missing
        // directory.
        if (!Directory.Exists(JobsFolder))
        {
            Directory.CreateDirectory(JobsFolder);
        }
    }

    /// <summary>
    /// Lazy iterator: the folder is checked and listed only when enumeration starts, and each file
    /// is read as it is yielded.
    /// </summary>
    public IEnumerable<SpoolJob> GetSpoolJobs()
    {
        if (!Directory.Exists(JobsFolder))
        {
            yield break;
        }
        DirectoryInfo directoryInfo = new(JobsFolder);

        // Matches only names ending in .prn.MDC.json, so raw .prn files and .MDC.local.json files
        // are skipped.
        foreach (var file in directoryInfo.GetFiles("*" + MetadataSpoolJobExtension))
        {
            yield return JsonConvert.DeserializeObject<SpoolJob>(File.ReadAllText(file.FullName), _jsonSerializerSettings)!;
        }
    }

    public IEnumerable<LocalJob> GetLocalJobs()
    {
        DirectoryInfo directoryInfo = new(JobsFolder);

        foreach (var file in directoryInfo.GetFiles("*" + MetadataLocalJobExtension))
        {
            yield return JsonConvert.DeserializeObject<LocalJob>(File.ReadAllText(file.FullName), _jsonSerializerSettings)!;
        }
    }

    /// <summary>
    /// Picks a new GUID and builds a path like Jobs/{guid}.prn, looping until no file with that
    /// name exists; the GUID is handed back so the job's Uuid can match the filename.
    /// </summary>
    private string GenerateFilePath(out string guid)
    {
        // Prevance of collision is very small but we need to check whether unique.
        string path;

        do
        {
            guid = Guid.NewGuid().ToString();

            path = Path.Combine(JobsFolder, guid + ".prn");
        }
        while (File.Exists(path));

        return path;
    }

    private string GetSpoolJobFilePath(BaseJob job)
    {
        return Path.Combine(JobsFolder, job.Uuid + ".prn");
    }

    private string GetMetadataSpoolJobFilePath(BaseJob job)
    {
        return GetSpoolJobFilePath(job) + MetadataSpoolJobExtension;
    }

    private string GetMetadataLocalJobFilePath(BaseJob job)
    {
        return Path.Combine(JobsFolder, job.Uuid + MetadataLocalJobExtension);
    }

    public void CreateJob(SpoolJob job, string jobFile)
    {
        var path = GenerateFilePath(out var guid);
        CreateJob(job, jobFile, path, guid);
    }

    /// <summary>
    /// Uses the path built from the job's current Uuid instead of generating a fresh one.
    /// </summary>
    public void CreateJob(SpoolJob job, string jobFile, string guid)
    {
        var path = GetSpoolJobFilePath(job);
        CreateJob(job, jobFile, path, guid);
    }

    /// <summary>
    /// Uuid is assigned before the metadata path is built because that path derives from it: for
    /// guid "abc" with a generated path, the raw file lands at Jobs/abc.prn and the metadata at
    /// Jobs/abc.prn.MDC.json. File.Move throws if the target already exists.
    /// </summary>
    private void CreateJob(SpoolJob job, string jobFile, string generatedPath, string guid)
    {
        job.Uuid = guid;

        // Move job to JobsFolder
        // We have to change folder in order to keep internal MD state consistent
        File.Move(jobFile, generatedPath);
        // File now points at the moved copy, so the stored metadata refers to the file inside the
        // jobs folder.
        job.File = generatedPath;

        var jobData = JsonConvert.SerializeObject(job, _jsonSerializerSettings);
        File.WriteAllText(GetMetadataSpoolJobFilePath(job), jobData);

        _logger.LogDebug("Job moved to jobs folder. | Uuid={Uuid}", job.Uuid);
    }

    /// <summary>
    /// A local job gets only a metadata file, Jobs/{Uuid}.MDC.local.json, and no raw file.
    /// </summary>
    public void CreateJob(LocalJob job)
    {
        job.Uuid = Guid.NewGuid().ToString();
        UpdateJobMetadata(job);
    }

    /// <summary>
    /// Returns false only when cancelling on the server fails with something other than an HTTP
    /// status below 500; the spool metadata file is then kept, so the job is still listed by
    /// GetSpoolJobs and deletion can be repeated.
    /// </summary>
    public async Task<bool> DeleteJob(SpoolJob job, bool deleteServerJob = true, CancellationToken ct = default)
    {
        DirectoryInfo directoryInfo = new(JobsFolder);

        string metadataFile = GetMetadataSpoolJobFilePath(job);
        // Deletes every file whose name starts with the Uuid, such as the raw .prn, except the
        // spool and local metadata files.
        foreach (var file in directoryInfo.GetFiles(job.Uuid + "*").Where(file => !file.FullName.ContainsAny(metadataFile, GetMetadataLocalJobFilePath(job))))
        {
            file.Delete();
        }

        if (deleteServerJob && job.ServerId.HasValue)
        {
            try
            {
                await _restClientApiV3PrintServer.DeleteJob(job.ServerId.Value, ct);
            }
            catch (HttpRequestException e) when (e.StatusCode!.Value < System.Net.HttpStatusCode.InternalServerError)
            {
                // A status below 500, such as 404, is treated as final: it is logged as a warning
                // and local deletion goes on.
                _logger.LogWarning("Cancelling job on print server failed. | Uuid={Uuid} | Error={Message}", job.Uuid, e.Message);
            }
            catch (Exception e)
            {
                _logger.LogError("Cancelling job on print server failed. We will try it later. | Uuid={Uuid} | Error={Message}", job.Uuid, e.Message);
                return false;
            }
        }

        // Spool metadata is removed last, after the server step, so a failed cancel leaves it in
        // place for a later attempt.
        File.Delete(GetMetadataSpoolJobFilePath(job));
        return true;
    }

    public void DeleteJob(LocalJob job)
    {
        // FileInfo.Delete does nothing if the file is already gone.
        new FileInfo(GetMetadataLocalJobFilePath(job)).Delete();
        _logger.LogInformation("Local job metadata file deleted. | {Uuid}", job.Uuid);
    }

    public void UpdateJobMetadata(SpoolJob job)
    {
        JsonSerializerSettings jsonSettings = new()
        {
            ContractResolver = new IncludingIgnoredAttributeContractResolver()
        };

        var jobData = JsonConvert.SerializeObject(job, jsonSettings);
        File.WriteAllText(GetMetadataSpoolJobFilePath(job), jobData);

        _logger.LogDebug("Job metadata updated. | Uuid={Uuid}", job.Uuid);
    }

    public void UpdateJobMetadata(LocalJob job)
    {
        JsonSerializerSettings jsonSettings = new()
        {
            ContractResolver = new IncludingIgnoredAttributeContractResolver()
        };

        var jobData = JsonConvert.SerializeObject(job, jsonSettings);
        File.WriteAllText(GetMetadataLocalJobFilePath(job), jobData);

        _logger.LogDebug("Job metadata updated. | Uuid={Uuid}", job.Uuid);
    }
}

/// <summary>
/// Resolver to ignore `IgnoreAttribute`
/// </summary>
internal class IncludingIgnoredAttributeContractResolver : DefaultContractResolver
{
    /// <summary>
    /// Clears Ignored on every property the base resolver creates, so members excluded by ignore
    /// attributes are serialized and deserialized like any other.
    /// </summary>
    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        JsonProperty property = base.CreateProperty(member, memberSerialization);
        property.Ignored = false;
        return property;
    }
}
