/*
 * Builds the release parameters for sending a local job to a chosen printer without the usual
 * server path, and the follow-up steps around that send. A ReleaseInfo from CreateReleaseInfo
 * carries the sender settings, the PJL and IPP data to inject and whether the terminal accounts
 * the job. SendJobToPrinterAsync consumes it: it releases the job, notifies the sender, and queues
 * the job for local accounting only when the terminal does not account it. Subclasses implement
 * ReleaseJobAsync, and SendRetryNotification asks the sender whether to try again.
 */
using DesktopClient.Service.JobProcessor.JobReleaser;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Threading.Tasks;

// ReSharper disable TooManyArguments

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal abstract class BaseFallbackStrategy
{
    /// <summary>
    /// If the resolved sender port is in this set, the job counts as accounted by the terminal even
    /// when the printer has no Fallback configuration.
    /// </summary>
    private static readonly int[] DevicePorts = [10010, 10011, 10012, 10013];

    private readonly ISenderParamsFactory _jobSenderParamsFactory;

    protected FallbackPrintingOptions Options { get; }

    protected ILogger Logger { get; }

    protected IJobReleaserProxy JobReleaserProxy { get; }

    protected NotificationProxy NotificationProxy { get; }

    protected LocalJobManager LocalJobManager { get; }

    protected BaseFallbackStrategy(ILogger<BaseFallbackStrategy> logger, IJobReleaserProxy jobReleaserProxy, ISenderParamsFactory senderParamsFactory, NotificationProxy notificationProxy, LocalJobManager localJobManager, IOptionsSnapshot<FallbackPrintingOptions> options)
    {
        Logger = logger;
        JobReleaserProxy = jobReleaserProxy;
        NotificationProxy = notificationProxy;
        LocalJobManager = localJobManager;
        _jobSenderParamsFactory = senderParamsFactory;
        // The options value is read once here, so later option changes are not seen by this
        // instance.
        Options = options.Value;
    }

    public abstract Task ReleaseJobAsync(LocalJob job);

    protected JobReleaserParams CreateJobReleaserParams(Printer printer, LocalJob job, bool pullPrint)
    {
        // With DeviceSpool entries, the protocol, port and queue come from the entry matching the
        // queue type. Otherwise the configured default DevicePort is used.
        var devicePort = printer.Fallback?.DeviceSpool != null ? GetDeviceSpoolPortConfiguration(printer, pullPrint) : Options.DevicePort;
        var dataToInject = GenerateDataToInject(job, printer);

        // IppUrl is chosen only for the IPP protocol; any other protocol gets IppsUrl. Either is
        // null when the printer has no Ipp settings.
        var jobSenderParams = _jobSenderParamsFactory.Create(
            devicePort.Protocol,
            job.File,
            printer.IpAddress,
            devicePort.Port,
            devicePort.Protocol == PrintingProtocol.IPP ? printer.Ipp?.IppUrl : printer.Ipp?.IppsUrl,
            job.Computer,
            devicePort.Queue,
            job.Sender,
            job.Name,
            clientVersion: null,
            ippOperationAttributes: dataToInject?.IppAttributes
        );
        // PjlActions is null when the printer has no data to inject.
        return new JobReleaserParams
        {
            JobFilePath = job.File,
            JobModifier = new JobModifier
            {
                OriginalBrand = printer.OriginalBrand,
                PjlActions = dataToInject?.PjlCmds,
                ReleaseOptions = job.ReleaseOptions
            },
            JobSender = jobSenderParams
        };
    }

    private DevicePort GetDeviceSpoolPortConfiguration(Printer printer, bool pullPrint)
    {
        // Takes the first entry whose QueueType is PullPrint when pullPrint is true and JobSpooler
        // otherwise. First throws InvalidOperationException when no entry matches. The
        // null-forgiving operators rely on the caller's DeviceSpool check.
        var queueConfig = printer.Fallback!.DeviceSpool!.First(deviceSpool => deviceSpool.QueueType == (pullPrint ? QueueType.PullPrint : QueueType.JobSpooler));
        return new DevicePort(queueConfig.Protocol, queueConfig.Port, queueConfig.QueueName);
    }

    protected ReleaseInfo CreateReleaseInfo(LocalJob job, Printer printer, bool pullPrint)
    {
        var jobReleaseParams = CreateJobReleaserParams(printer, job, pullPrint);
        // For example, a printer without Fallback whose resolved port is outside DevicePorts gives
        // false, so SendJobToPrinterAsync queues the job for local accounting.
        bool accountedByTerminal = printer.Fallback is not null || DevicePorts.Contains(jobReleaseParams.JobSender.Config.ConnectionConfig.PrinterInfo.Port);
        return new ReleaseInfo
        {
            AccountedByTerminal = accountedByTerminal,
            Printer = printer,
            JobReleaseParams = jobReleaseParams,
            PullPrint = pullPrint
        };
    }

    /// <summary>
    /// Returns null without a DataToInject template. Otherwise the template is serialized to JSON,
    /// its placeholders are replaced as text, and the result is parsed back. Text values go through
    /// EscapeJsonValue so quotes or backslashes keep the JSON valid. The numeric ids are inserted
    /// as they are, and a null projectId removes the placeholder.
    /// </summary>
    private static DataToInject? GenerateDataToInject(LocalJob job, Printer printer)
    {
        if (printer.Fallback?.DataToInject is null)
            return null;

        var injectDataString = JsonConvert.SerializeObject(printer.Fallback.DataToInject)
            .Replace("%userId%", job.UserId.ToString())
            .Replace("%projectId%", job.ProjectId?.ToString())
            .Replace("%username%", EscapeJsonValue(job.UserName))
            .Replace("%accountRef%", EscapeJsonValue(job.AccountReference))
            .Replace("%fbUuid%", EscapeJsonValue(job.Uuid));

        var dataToInject = JsonConvert.DeserializeObject<DataToInject>(injectDataString);

        // Every PJL command is cast to string and wrapped into a single PjlActionInsert. The IPP
        // attributes pass through unchanged.
        return new DataToInject
        {
            IppAttributes = dataToInject.IppAttributes,
            PjlCmds =
            [
                PjlActionInsert.Create(dataToInject.PjlCmds.Select(cmd => (string)cmd))
            ]
        };
    }

    private static string? EscapeJsonValue(string? value)
    {
        // JsonConvert.ToString returns a quoted JSON literal, and the slice drops the outer
        // quotes. For example, a"b becomes "a\"b" and then a\"b.
        return value is null ? null : JsonConvert.ToString(value)[1..^1];
    }

    /// <summary>
    /// Returns true once the release, the notification and any local queueing are done. An
    /// exception from any of these steps is logged with the sender settings, and the method returns
    /// false.
    /// </summary>
    protected async Task<bool> SendJobToPrinterAsync(LocalJob job, ReleaseInfo jobReleaseInfo)
    {
        try
        {
            JobReleaserProxy.ReleaseJob(jobReleaseInfo.JobReleaseParams);

            string titleKey;
            string bodyKey;
            if (!jobReleaseInfo.PullPrint)
            {
                titleKey = "Notification.Fallback.DirectPrintSuccess.Title";
                bodyKey = "Notification.Fallback.DirectPrintSuccess.Detail";
            }
            else
            {
                titleKey = "Notification.Fallback.PullPrintSuccess.Title";
                bodyKey = "Notification.Fallback.PullPrintSuccess.Detail";
            }

            // A location of "Floor 2" becomes " (Floor 2)". A null or empty location adds nothing.
            var custom = jobReleaseInfo.Printer.Location is null or {Length: 0} ? "" : $" ({jobReleaseInfo.Printer.Location})";

            await NotificationProxy.SendNotificationAsyncWithoutThrow(job.Sender, titleKey, bodyKey, jobReleaseInfo.Printer.Name, custom).ConfigureAwait(false);

            // The printer is set before the job is queued, so the locally accounted job records
            // where it printed.
            job.Printer = jobReleaseInfo.Printer;

            // Jobs the terminal accounts are not queued here.
            if (!jobReleaseInfo.AccountedByTerminal)
            {
                LocalJobManager.EnqueueLocalJob(job);
            }

            Logger.LogInformation("Fallback job printed. | Uuid={Uuid} | PullPrint={PullPrint} | Address={PrinterAddress} | AccountedByTerminal={AccountedByTerminal}", job.Uuid, jobReleaseInfo.PullPrint, jobReleaseInfo.Printer.IpAddress, jobReleaseInfo.AccountedByTerminal);
            return true;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Releasing fallback job failed. | Uuid={Uuid} | PrinterAddress={PrinterAddress} | Protocol={PrintingProtocol} | Port={PrintingPort} | Error={Message}", job.Uuid, jobReleaseInfo.JobReleaseParams.JobSender.Config.ConnectionConfig.PrinterInfo.Address, jobReleaseInfo.JobReleaseParams.JobSender.Config.PrintingProtocol, jobReleaseInfo.JobReleaseParams.JobSender.Config.ConnectionConfig.PrinterInfo.Port, ex.Message);
            return false;
        }
    }

    /// <summary>
    /// Returns true only when the interactive notification returns true. A failure to send is
    /// logged and treated as a cancel.
    /// </summary>
    protected async Task<bool> SendRetryNotification(LocalJob job, ReleaseInfo jobReleaseInfo)
    {
        bool retry = false;
        try
        {
            retry = await NotificationProxy.SendInteractiveNotificationAsync(job.Sender, "Notification.Fallback.SendingFailed.Title", "Notification.Fallback.SendingFailed.Detail", "Button.Yes.Text", "Button.Cancel.Text", jobReleaseInfo.Printer.Name).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Logger.LogWarning("Sending a retry notification failed. | Error={Message}", ex.Message);
        }

        if (!retry)
        {
            Logger.LogInformation("User canceled the fallback job. Job will be deleted. | Uuid={Uuid} | Sender={Sender}", job.Uuid, job.Sender);
        }

        return retry;
    }
}
