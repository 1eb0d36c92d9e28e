/*
 * Releases a job held on this client in client spooling mode to a printer. The command parameters
 * are bound to a typed object, and the job is taken from the ClientSpoolManager. A releaser
 * request is then built from the job's stored file, sender and name together with printer, queue
 * and modification settings from the command. After the release attempt the manager is told
 * whether to delete the job's local data, and the outcome is mapped to Ok, Error or ErrorRetry.
 */
using DesktopClient.Service.JobProcessor.Exceptions;
using DesktopClient.Service.JobProcessor.JobReleaser;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.Jobs.SpoolingJobs;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Messages;
using DesktopClient.Shared.Models.Messages.Commands;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace DesktopClient.Service.Messaging.Client.Commands;

internal class ReleaseClientSpoolingJobCommand : ICommand
{
    public string CommandName => WellKnownCommands.ReleaseClientSpoolingJob;

    private readonly ILogger _logger;
    private readonly JobManagerProvider _jobManagerProvider;
    private readonly IJobReleaserProxy _jobReleaser;
    private readonly ISenderParamsFactory _senderParamsFactory;

    public ReleaseClientSpoolingJobCommand(ILogger<ReleaseClientSpoolingJobCommand> logger, JobManagerProvider jobManagerProvider, ISenderParamsFactory senderParamsFactory, IJobReleaserProxy jobReleaser)
    {
        _logger = logger;
        _jobManagerProvider = jobManagerProvider;
        _jobReleaser = jobReleaser;
        _senderParamsFactory = senderParamsFactory;
    }

    /// <summary>
    /// Runs synchronously and returns already completed tasks.
    /// </summary>
    public Task<CommandResponse> ExecuteCommand(Command command)
    {
        // Round-trips the untyped Params through a JObject to bind them to
        // ReleaseClientSpoolingJobCommandParams.
        var jobData = JObject.FromObject(command.Data.Params).ToObject<ReleaseClientSpoolingJobCommandParams>();

        _logger.LogInformation("Releasing job started. | Uuid={Uuid} | ServerId={ServerId}", jobData.Job.Uuid, jobData.Job.Id);

        // Check manager type
        if (_jobManagerProvider.JobManager is not ClientSpoolManager clientSpoolManager)
        {
            // Any other job manager cannot hold client-spooled jobs, so the command ends with
            // Error and nothing is released.
            const string message = "Client is not in client spooling mode.";
            var commandResp = new CommandResponse(CommandResult.Error, message);

            _logger.LogInformation("Releasing job failed. | Uuid={Uuid} | ServerId={ServerId} | Error={Message}", jobData.Job.Uuid, jobData.Job.Id, message);
            return Task.FromResult(commandResp);
        }

        SpoolJob? job;

        try
        {
            // Any exception from the lookup is returned as a non-retryable Error carrying the
            // exception message.
            job = clientSpoolManager.GetJobForReleasing(jobData.Job.Uuid);
        }
        catch (Exception e)
        {
            var commandResp = new CommandResponse(CommandResult.Error, e.Message);

            _logger.LogWarning("Releasing job failed. | Uuid={Uuid} | ServerId={JobId} | Error={Message}", jobData.Job.Uuid, jobData.Job.Id, e.Message);
            return Task.FromResult(commandResp);
        }
        
        // Path, computer, sender and name come from the locally stored job; address, protocol,
        // queue name, credentials and modifications come from the command.
        var jobReleaserParams = new JobReleaserParams
        {
            JobFilePath = job!.File,
            JobModifier = new JobModifier
            {
                OriginalBrand = jobData.Printer.OriginalBrand,
                PjlActions = jobData.Job.PjlActions,
                ReleaseOptions = jobData.Job.ReleaseOptions,
                Watermarks = jobData.Job.Watermarks,
            },
            JobSender = _senderParamsFactory.Create(
                jobData.Queue.Protocol, 
                job.File,
                jobData.Printer.Ip,
                jobData.Printer.Port,
                jobData.Printer.IppUrl,
                job.Computer,
                jobData.Queue.Name,
                job.Sender,
                job.Name, 
                clientVersion: null,
                ippOperationAttributes: jobData.Job.IppOperationAttributes,
                adminCredentials: jobData.Printer.AdminCredentials) 
        };

        try
        {
            _jobReleaser.ReleaseJob(jobReleaserParams);

            // An explicit KeepForReprint wins, and when it is null the queue's Private flag
            // decides. For example, KeepForReprint null on a private queue keeps the data, while
            // KeepForReprint false deletes it even on a private queue.
            bool deleteJobData = !(jobData.Job.KeepForReprint ?? jobData.Queue.Private);
            if (deleteJobData)
            {
                _logger.LogInformation("Keep for reprint false, deleting local data. | Uuid={Uuid} | ServerId={JobId}", jobData.Job.Uuid, jobData.Job.Id);
            }

            // Reached only after ReleaseJob returns without throwing.
            clientSpoolManager.FinishReleasing(job, deleteJobData);

            var response = new CommandResponse(CommandResult.Ok);

            _logger.LogInformation("Releasing job finished. | Uuid={Uuid} | ServerId={JobId}", jobData.Job.Uuid, jobData.Job.Id);
            return Task.FromResult(response);
        }
        catch (JobProcessorException e)
        {
            _logger.LogWarning("Releasing job failed. | Uuid={Uuid} | ServerId={JobId} | Error={Message}", jobData.Job.Uuid, jobData.Job.Id, e.Message);

            // Unrecoverable failures delete the local data and answer Error; recoverable ones keep
            // it and answer ErrorRetry so the release can be repeated.
            clientSpoolManager.FinishReleasing(job!, e.Unrecoverable);
         
            return e.Unrecoverable ? 
                Task.FromResult(new CommandResponse(CommandResult.Error, e.Message)) : 
                Task.FromResult(new CommandResponse(CommandResult.ErrorRetry, e.Message));
        }
        catch (Exception e)
        {
            // Other exceptions skip FinishReleasing entirely and are reported as retryable.
            _logger.LogWarning("Releasing job failed. | Uuid={Uuid} | ServerId={JobId} | Error={Message}", jobData.Job.Uuid, jobData.Job.Id, e.Message);
            return Task.FromResult(new CommandResponse(CommandResult.ErrorRetry, e.Message));
        }
    }
}
