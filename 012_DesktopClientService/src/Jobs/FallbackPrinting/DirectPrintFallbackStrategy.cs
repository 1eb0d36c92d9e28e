/*
 * Releases a fallback job straight to the printer that the factory matched to its queue, retrying
 * while sends fail and the retry notification asks for another attempt. Each pass checks the
 * printer's availability first. Once the printer is unavailable, the job is handed to the
 * printer-selection strategy and the loop ends.
 */
using DesktopClient.Service.JobProcessor.JobReleaser;
using DesktopClient.Service.JobProcessor.JobSender;
using DesktopClient.Service.Jobs.LocalJobs;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal class DirectPrintFallbackStrategy : BaseFallbackStrategy
{
	private readonly Printer _printer;
	private readonly PrinterSelectionFallbackStrategy _printerSelectionFallbackStrategy;

	public DirectPrintFallbackStrategy(
		ILogger<DirectPrintFallbackStrategy> logger,
		IOptionsSnapshot<FallbackPrintingOptions> fallbackPrintingOptions,
		IJobReleaserProxy jobReleaserProxy,
		ISenderParamsFactory senderParamsFactory,
		PrinterSelectionFallbackStrategy printerSelectionFallbackStrategy,
		NotificationProxy notificationProxy,
		LocalJobManager localJobManager,
		Printer printer
	) : base(logger, jobReleaserProxy, senderParamsFactory, notificationProxy, localJobManager, fallbackPrintingOptions)
	{
		_printerSelectionFallbackStrategy = printerSelectionFallbackStrategy;
		_printer = printer;
	}

	public override async Task ReleaseJobAsync(LocalJob job)
	{
		Logger.LogInformation("Checking availability of the direct printer for fallback... | PrinterAddress={PrinterAddress}", _printer.IpAddress);

		// Each retry checks availability again, so a printer that goes down between attempts sends
		// the job to printer selection instead of failing again.
		bool retry;
		do
		{
			if (await _printer.IsAvailable().ConfigureAwait(false))
			{
				Logger.LogInformation("The direct printer is available. Printing fallback job to the direct printer without selecting printer. | Uuid={Uuid} | Queue={Queue} | PrinterAddress={PrinterAddress}", job.Uuid, job.Queue, _printer.IpAddress);

				var releaseInfo = CreateReleaseInfo(job, _printer, false);
				// retry becomes true only when the send reports failure; a successful send ends
				// the loop.
				retry = !await SendJobToPrinterAsync(job, releaseInfo).ConfigureAwait(false);
				if (retry)
				{
					// After a failed send, the result of the retry notification decides whether
					// another pass runs.
					retry = await SendRetryNotification(job, releaseInfo);
				}
			}
			else
			{
				Logger.LogDebug("The direct printer is unavailable. Fallback to printer selection fallback strategy. | PrinterAddress={PrinterAddress}", _printer.IpAddress);

				// The break is needed because retry is unassigned on this branch; the other
				// strategy now owns the job.
				await _printerSelectionFallbackStrategy.ReleaseJobAsync(job).ConfigureAwait(false);
				break;
			}
		} while (retry);
	}
}
