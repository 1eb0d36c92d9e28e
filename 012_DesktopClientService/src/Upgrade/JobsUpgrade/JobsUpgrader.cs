/*
 * Migrates jobs stored in a legacy on-disk format, *.spsjob JSON files in the jobs folder under
 * the data folder, into the current job managers during service start. Each file is deserialized
 * to an OldJob and routed by its flags. A job without job data becomes an LPM local job, a
 * fallback-printed one becomes a fallback local job, a spooled one is written to JobStorage and
 * handed to the client spool manager, and any other is replayed as a received LPR job. After a
 * successful migration, every legacy file matching the job's uuid is deleted. Once no legacy job
 * files remain, the cfl and dfl subfolders are removed. StopAsync cancels a token that is checked
 * between jobs.
 */
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Jobs.Lpr;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Service.JobProcessor;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sellerex.Async;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.Upgrade.JobsUpgrade;

class JobsUpgrader : IStartableService
{
    private readonly ILogger _logger;
    private readonly StorageOptions _storageOptions;
    private readonly JobManagerProvider _jobManagerProvider;
    private readonly JobStorage _jobStorage;
    private readonly LocalJobManager _localJobManager;

    /// <summary>
    /// Created in StartAsync and cancelled in StopAsync; the token passed to StartAsync is not
    /// used. The null-conditional in StopAsync covers a stop that arrives before a start.
    /// </summary>
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// Job files are listed only directly in this folder, while DeleteOldJobFiles also searches its
    /// subfolders.
    /// </summary>
    private string _oldJobsFolder => Path.Combine(this._storageOptions.DataApplicationFolder, "jobs");
    private static string _oldJobPattern => "*.spsjob";

    public JobsUpgrader(
        ILogger<JobsUpgrader> logger,
        IOptions<StorageOptions> storageOptions,
        JobManagerProvider jobManagerProvider,
        JobStorage jobStorage,
        LocalJobManager localJobManager)
    {
        this._logger = logger;
        this._storageOptions = storageOptions.Value;
        this._jobManagerProvider = jobManagerProvider;
        this._jobStorage = jobStorage;
        this._localJobManager = localJobManager;
    }

    /// <summary>
    /// Runs the whole upgrade synchronously before returning a completed task, so startup waits for
    /// it. Failures are logged and swallowed so the host keeps starting.
    /// </summary>
    public Task StartAsync(CancellationToken ct)
    {
        this._cancellationTokenSource = new CancellationTokenSource();
        try
        {
            this.RunUpgrade();
        }
        catch (OperationCanceledException)
        {
            this._logger.LogInformation("Jobs upgrade cancelled. Stopping requested.");
        }
        catch (Exception ex)
        {
            this._logger.LogError(ex, "Jobs upgrade failed. | Error={Message}", ex.Message);
        }
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken ct)
    {
        this._cancellationTokenSource?.Cancel();
        return Task.CompletedTask;
    }

    private void RunUpgrade()
    {
        // The sequence is lazy, so Any, Count and the foreach each scan the folder again.
        var files = this.GetOldJobs();
        if (!files.Any())
        {
            this.RemoveOldDirectories();
            return;
        }

        this._logger.LogInformation("Upgrading jobs. | JobsCount={Count}", files.Count());
        foreach (var file in files)
        {
            this.UpgradeJob(file);
            // Checked only after a job finishes, so a stop request never interrupts a job that is
            // partway through migration.
            this._cancellationTokenSource.Token.ThrowIfCancellationRequested();
        }

        // Not reached after cancellation, and skipped while a failed job is kept for a retry, so
        // the old folders survive until every job has been processed.
        if (!this.GetOldJobs().Any())
        {
            this.RemoveOldDirectories();
        }
    }

    private void RemoveOldDirectories()
    {
        try
        {
            // Only these two subfolders are removed; the jobs folder itself and any other content
            // stay.
            var cflFolder = new DirectoryInfo(Path.Combine(this._oldJobsFolder, "cfl"));
            var dflFolder = new DirectoryInfo(Path.Combine(this._oldJobsFolder, "dfl"));

            if (cflFolder.Exists)
            {
                cflFolder.Delete(recursive: true);
            }
            if (dflFolder.Exists)
            {
                dflFolder.Delete(recursive: true);
            }
        }
        catch (Exception ex)
        {
            this._logger.LogWarning("Removing job old folders (cfl, dfl) failed. | Error={Message}", ex.Message);
        }
    }

    private void UpgradeJob(string jobFile)
    {
        OldJob job;
        try
        {
            var text = File.ReadAllText(jobFile);
            // Newtonsoft returns null for a "null" document; turning that into an exception sends
            // it down the same path as unreadable JSON.
            job = JsonConvert.DeserializeObject<OldJob>(text) ?? throw new InvalidDataException("Job file contains no job.");
        }
        catch (Exception ex)
        {
            // With no parsed job there is no uuid, so the file name stands in for it:
            // "/data/jobs/abc.spsjob" yields "abc", and every legacy file containing "abc" is
            // removed so the broken job is not retried.
            this.DeleteOldJobFiles(Path.GetFileNameWithoutExtension(jobFile));
            this._logger.LogError("Error while loading job for upgrade. | Job={jobFile} | Error={Message}", jobFile, ex.Message);
            return;
        }

        this._logger.LogInformation("Upgrading job. | Uuid={Uuid}", job.LocalJobId);

        try
        {
            // Fallback printing takes precedence over spooling when both flags are set; jobs
            // without job data never look at either flag.
            if (job.HasJobData)
            {
                if (job.PrintedToFailOver)
                {
                    this.UpgradeFallbackJob(job);
                }
                else if (job.SentToFennoNo)
                {
                    this.UpgradeClientSpoolJob(job);
                }
                else
                {
                    this.UpgradeReceivingJob(job);
                }
            }
            else
            {
                this.UpgradeLpmJob(job);
            }
        }
        catch (Exception ex)
        {
            // No files are deleted here, so a job that threw during migration is picked up again
            // on the next start.
            this._logger.LogError("Upgrading job failed. | Uuid={Uuid} | Error={Message}", job.LocalJobId, ex.Message);
        }
    }

    private void UpgradeReceivingJob(OldJob job)
    {
        if (!this.ValidateJob(job, out var controlFile, out var dataFile))
        {
            this.DeleteOldJobFiles(job);
            return;
        }

        // The control file supplies the host, user and job name; the fourth parsed value is
        // ignored.
        Jobs.Lpr.ControlDataFile.Parse(File.ReadAllText(controlFile), out var computer, out var username, out var job_name, out _);
        var parameters = new ReceiveJobParams(
            dataFile,
            job_name,
            computer,
            job.StoredCommand.Queue,
            username,
            new FileInfo(dataFile).Length,
            null);
        // Old files are deleted only after ReceiveJob returns. If it throws, the catch in
        // UpgradeJob keeps them for a retry.
        this._jobManagerProvider.JobManager.ReceiveJob(parameters);
        this.DeleteOldJobFiles(job);
    }

    private void UpgradeFallbackJob(OldJob job)
    {
        var localJob = this.OldJobToLocal(job);
        // A missing FallbackPrinter throws here, and the job is kept for a retry.
        localJob.Printer = job.FallbackPrinter;
        localJob.Printer.Id = null;
        localJob.Source = LocalJobSource.Fallback;

        this._localJobManager.EnqueueLocalJob(localJob);

        this._logger.LogInformation("Job upgraded. | Uuid={Uuid}", job.LocalJobId);
        this.DeleteOldJobFiles(job);
    }

    private void UpgradeLpmJob(OldJob job)
    {
        // Relies on ServerJobData being present; if it is null, the exception leaves the job files
        // in place.
        var localJob = this.OldJobToLocal(job);
        localJob.PrinterName = job.ServerJobData.LocalPrinterName;
        localJob.Source = LocalJobSource.Lpm;

        this._localJobManager.EnqueueLocalJob(localJob);

        this._logger.LogInformation("Job upgraded. | Uuid={Uuid}", job.LocalJobId);
        this.DeleteOldJobFiles(job);
    }

    private LocalJob OldJobToLocal(OldJob job)
    {
        // Printer and source are left for the caller to set. Owner fills both Sender and UserName.
        return new LocalJob()
        {
            AccountReference = job.ServerJobData.AccountReference,
            ProjectId = job.ServerJobData.ProjectId,
            Computer = job.ServerJobData.Computer,
            Created = job.ServerJobData.Timestamp,
            ReasonForRejection = job.ServerJobData.ReasonForRejection,
            Sender = job.ServerJobData.Owner,
            UserName = job.ServerJobData.Owner,
            Name = job.ServerJobData.Name,
            Size = job.ServerJobData.Size,
            JobInfo = job.ServerJobData.JobInfo
        };
    }

    private void UpgradeClientSpoolJob(OldJob job)
    {
        if (this.ValidateJob(job, out var controlFile, out var dataFile) is false)
        {
            this.DeleteOldJobFiles(job);
            return;
        }

        Jobs.Lpr.ControlDataFile.Parse(File.ReadAllText(controlFile), out var computer, out var sender, out var job_name, out _);

        // Without a client spool manager the job cannot be placed anywhere, so its files are
        // dropped rather than retried.
        if (this._jobManagerProvider.JobManager is not ClientSpoolManager manager)
        {
            this.DeleteOldJobFiles(job);
            this._logger.LogError("Job upgrade failed. Client job spooling is not set. | Uuid={Uuid}", job.LocalJobId);
            return;
        }

        var queueName = job.StoredCommand.Queue;
        // The old local job id becomes the spool job's uuid, so the job keeps its identity across
        // the upgrade.
        var spoolJob = new DesktopClient.Shared.Models.Jobs.SpoolJob()
        {
            Uuid = job.LocalJobId,
            Name = job_name,
            Computer = computer,
            Queue = new DesktopClient.Shared.Models.Jobs.Queue()
            {
                Name = queueName,
                IppServerUrl = new Uri($"https://server:8090/queue/{queueName}"),
            },
            Sender = sender,
            Size = new FileInfo(dataFile).Length,
            State = DesktopClient.Shared.Models.Jobs.JobState.Ready,
            JobType = DesktopClient.Shared.Models.Jobs.JobType.ProcessingNotStarted
        };

        try
        {
            // Creates the stored job from the old data file under the old uuid.
            this._jobStorage.CreateJob(spoolJob, dataFile, job.LocalJobId);
        }
        catch (Exception ex)
        {
            this._logger.LogError("Job upgrade failed. Job file couldn't be created. | Uuid={Uuid} | Error={Message}", job.LocalJobId, ex.Message);
            // The files are not deleted on this path, so a failed create is attempted again on the
            // next start.
            return;
        }
        // Metadata is saved as already parsed before the manager sees the job, so it is queued as
        // ready rather than sent back through parsing.
        spoolJob.ParserResult = DesktopClient.Shared.Models.ParserResult.Successful;
        this._jobStorage.UpdateJobMetadata(spoolJob);

        manager.AddReadyJob(spoolJob);
        this.DeleteOldJobFiles(job);
        this._logger.LogInformation("Job upgraded. | Uuid={Uuid}", spoolJob.Uuid);
    }

    private void DeleteOldJobFiles(OldJob job)
    {
        this.DeleteOldJobFiles(job.LocalJobId);
    }

    private void DeleteOldJobFiles(string uuid)
    {
        try
        {
            // The pattern is "*" + uuid + "*.spsjob". For uuid "abc" it matches any file anywhere
            // under the jobs folder whose name contains "abc" and ends in ".spsjob".
            var files = Directory.EnumerateFiles(this._oldJobsFolder, $"*{uuid}{_oldJobPattern}", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }
        catch (Exception ex)
        {
            // Deletion failures only log a warning, so the upgrade continues and the remaining
            // files are found again on the next start.
            this._logger.LogWarning("Deleting old job failed. | Uuid={Uuid} | Error={Message}", uuid, ex.Message);
        }
    }

    private bool ValidateJob(OldJob job, out string controlFile, out string dataFile)
    {
        // On failure both out values stay empty, and callers delete the job instead of reading
        // them.
        controlFile = string.Empty;
        dataFile = string.Empty;
        if (job.StoredCommand.CommandCode != (int)CommandCode.ReceivePrintJob)
        {
            this._logger.LogError("Job upgrade failed. Unexcpected command code. | Uuid={Uuid} | CommandCode={CommandCode}", job.LocalJobId, job.StoredCommand.CommandCode);
            return false;
        }

        // Only the first subcommand with each code is used; further control or data subcommands
        // are ignored.
        var control = job.StoredCommand.SubCommands.FirstOrDefault(x => x.CommandCode == (int)CommandCode.ControlFile);
        var data = job.StoredCommand.SubCommands.FirstOrDefault(x => x.CommandCode == (int)CommandCode.DataFile);

        if (control == null || data == null)
        {
            this._logger.LogError("Job upgrade failed. Control or data command is missing. | Uuid={Uuid}", job.LocalJobId);
            return false;
        }

        // Both backing files must still exist on disk, because the callers read the control file
        // and measure the data file.
        if (!File.Exists(control.BackingDataFilePath) || !File.Exists(data.BackingDataFilePath))
        {
            this._logger.LogError("Job upgrade failed. Control or data file is missing. | Uuid={Uuid}", job.LocalJobId);
            return false;
        }

        controlFile = control.BackingDataFilePath;
        dataFile = data.BackingDataFilePath;

        return true;
    }

    private IEnumerable<string> GetOldJobs()
    {
        if (!Directory.Exists(this._oldJobsFolder))
        {
            return Enumerable.Empty<string>();
        }
        // The default search covers only the top folder, so files in subfolders are never upgraded
        // as separate jobs.
        return Directory.EnumerateFiles(this._oldJobsFolder, _oldJobPattern);
    }
}
