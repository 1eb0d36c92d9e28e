/*
 * Releases a local job by asking the job's sender, through a caller proxy, to pick a fallback
 * printer from the configured list, then sending the job to that printer. An expired selection
 * notifies the sender with the fallback-printer-timeout reason and drops the job. If the send
 * fails, the base class's retry notification decides whether the user is asked again or the job is
 * discarded. ReleaseJobAsync repeats the select-and-send round until a round ends in success or
 * discard; exceptions are logged and rethrown.
 */
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.JobProcessor.JobReleaser;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal class PrinterSelectionFallbackStrategy:BaseFallbackStrategy
{
    private readonly ICallerProxy<ILocalJobService> _localJobServiceProxy;

    /// <summary>
    /// Outcome of one round: Retry starts a new selection, while Discard and Success both end the
    /// loop.
    /// </summary>
    private enum SelectPrinterAndSendJobResult
    {
        Retry,
        Discard,
        Success
    }

    public PrinterSelectionFallbackStrategy(
        [NotNull] ILogger<PrinterSelectionFallbackStrategy> logger, 
        [NotNull] IOptionsSnapshot<FallbackPrintingOptions>? options,
        IJobReleaserProxy jobReleaserProxy,
        ISenderParamsFactory senderParamsFactory,
        ICallerProxy<ILocalJobService> localJobServiceProxy,
        LocalJobManager localJobManager,
        NotificationProxy notificationProxy)
        : base(logger, jobReleaserProxy, senderParamsFactory, notificationProxy, localJobManager, options)
    {
        _localJobServiceProxy = localJobServiceProxy;
    }

    public override async Task ReleaseJobAsync(LocalJob job)
    {
        // The loop has no round limit; it ends only when a round returns Success or Discard, or
        // throws.
        bool retry = false;
        do
        {
            retry = await SelectPrinterAndSendJobAsync(job) == SelectPrinterAndSendJobResult.Retry;
        } 
        while (retry);
    }

    private async Task<SelectPrinterAndSendJobResult> SelectPrinterAndSendJobAsync(LocalJob job)
    {
        try
        {
            // The sender's side chooses among Options.Printers; the result says whether the choice
            // expired or asked for pull print, and it carries the chosen Printer.
            var result = await _localJobServiceProxy.CallAsync(job.Sender, xp => xp.GetFallbackPrinter(job, Options.Printers)); 
            if (result.Result == Shared.Models.Services.LocalJob.GetFallbackPrinterResult.Expired)
            {
                Logger.LogDebug("A user didn't select a fallback printer. | Uuid={Uuid} | Sender={Sender}",job.Uuid, job.Sender);
                // Looks up the title and body translation keys for the timeout reason, and the
                // notification also receives the job name.
                var (title, body) = TranslationsConstants.RejectReason2TranslationKey[RejectReason.FallbackPrinterTimeout];
                await NotificationProxy.SendNotificationAsyncWithoutThrow(job.Sender, title, body, job.Name);
                return SelectPrinterAndSendJobResult.Discard;
            }

            // Every non-expired result other than PullPrint is treated as a direct print to the
            // chosen printer.
            var pullPrint = result.Result == Shared.Models.Services.LocalJob.GetFallbackPrinterResult.PullPrint;
            Logger.LogDebug("A user selected a fallback printer. | Uuid={Uuid} | Sender={Sender} | PrinterAddress={PrinterAddress} | PullPrint={PullPrint}",job.Uuid, job.Sender, result.Printer.IpAddress, pullPrint);
            var releaseInfo = CreateReleaseInfo(job, result.Printer, pullPrint);
            if (await SendJobToPrinterAsync(job, releaseInfo).ConfigureAwait(false))
            {
                return SelectPrinterAndSendJobResult.Success;
            }

            // After a failed send the user is asked through SendRetryNotification; true starts a
            // new selection round, and anything else discards the job.
            if (await SendRetryNotification(job, releaseInfo).ConfigureAwait(false))
            {
                return SelectPrinterAndSendJobResult.Retry;
            }

            return SelectPrinterAndSendJobResult.Discard;
        }
        catch (Exception ex)
        {
            // Errors are logged with the job id and rethrown, so ReleaseJobAsync ends on the first
            // exception rather than starting another round.
            Logger.LogError(ex, "Retry fallback strategy failed. | Uuid={Uuid}", job.Uuid);
            throw;
        }
    }
}
