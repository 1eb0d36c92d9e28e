/*
 * Carries a spooled job that is to be printed through fallback through a no-printer check,
 * parsing, a policy check and release. ProcessAsync stops early with a sender notification when no
 * fallback printers are configured. Otherwise it parses the spool file if needed, turns the
 * SpoolJob into a LocalJob and asks the sender's local job service whether the job may print. Only
 * then does it let FallbackStrategyFactory pick a strategy to release the job. Fallback options
 * are read live from the options monitor, and an OnChange subscription that only logs is held
 * until disposal.
 */
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Service.JobProcessor.JobParser;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Service.Notifications;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Sellerex.Options;

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal class FallbackManager : IDisposable
{
	private readonly ILogger _logger;
	private readonly IJobParser _jobParser;
	private readonly ICallerProxy<ILocalJobService> _localJobServiceProxy;
	private readonly OptionsMonitorExtended<FallbackPrintingOptions> _optionsMonitor;
	private readonly NotificationProxy _notificationProxy;
	private readonly FallbackStrategyFactory _fallbackStrategyFactory;
	private readonly IDisposable? _optionsChanged;
	private bool disposedValue;

	/// <summary>
	/// Read from CurrentValue on each access, so it reflects configuration changes without
	/// rebuilding the manager.
	/// </summary>
	public bool Enabled => _optionsMonitor.CurrentValue.Enabled;

	public FallbackManager(
		ILogger<FallbackManager> logger,
		IJobParser jobParser,
		ICallerProxy<ILocalJobService> localJobServiceProxy,
		OptionsMonitorExtended<FallbackPrintingOptions> optionsMonitor,
		IOptionsMonitor<GeneralOptions> generalOptions,
		NotificationProxy notificationProxy,
		FallbackStrategyFactory fallbackStrategyFactory
	)
	{
		_logger = logger;
		_jobParser = jobParser;
		_localJobServiceProxy = localJobServiceProxy;
		_optionsMonitor = optionsMonitor;
		_notificationProxy = notificationProxy;
		_fallbackStrategyFactory = fallbackStrategyFactory;

		_optionsChanged = _optionsMonitor.OnChange(OnOptionsChanged);

		if (_optionsMonitor.CurrentValue.Enabled)
		{
			_logger.LogDebug("FallbackManager initialized. | FallbackPrinters={FallbackPrinters}", _optionsMonitor.CurrentValue.Printers?.Select(printer => (printer.Name, printer.IpAddress)));
		}
	}

	private void OnOptionsChanged(FallbackPrintingOptions options)
	{
		_logger.LogDebug("FallbackOptions changed. | Enabled={Enabled} | FallbackPrinters={FallbackPrinters}", options.Enabled, _optionsMonitor.CurrentValue.Printers?.Select(printer => (printer.Name, printer.IpAddress)));
	}

	public async Task ProcessAsync(SpoolJob job, CancellationToken ct)
	{
		try 
		{ 
			// A null or empty printer list discards the job before any parsing, after telling the
			// sender through a notification call that does not throw.
			if (_optionsMonitor.CurrentValue.Printers is null || !_optionsMonitor.CurrentValue.Printers.Any())
			{
				_logger.LogWarning("There is no fallback printer, job discarded. | Uuid={Uuid} | Sender={Sender}", job.Uuid, job.Sender);
				await _notificationProxy.SendNotificationAsyncWithoutThrow(job.Sender, "Notification.FallbackPrintingFailed.Title", "Notification.FallbackPrintingFailed.NoPrintersAvailable", new[] { job.Name }).ConfigureAwait(false);
				return;
			}

			// A parse failure only marks the job Failed and logs it; processing goes on with
			// whatever JobInfo the job already had.
			ParseJobIfNotParsed(job, ct);

			var localJob = ConvertSpoolJobToLocal(job);

			// False means the policy rejected or skipped the job; any notification was already
			// sent inside CheckPolicyAsync.
			if (!await CheckPolicyAsync(localJob, ct).ConfigureAwait(false))
			{
				return;
			}

			var fallbackStrategy = await _fallbackStrategyFactory.CreateAsync(localJob).ConfigureAwait(false);

			await fallbackStrategy.ReleaseJobAsync(localJob).ConfigureAwait(false);
		} 
		catch (ClientNotFoundException)
		{
			// The try covers every step, so a ClientNotFoundException from any of them ends
			// processing here and the job is only logged and dropped.
			_logger.LogWarning("UI Agent not found, job discarded. | Uuid={Uuid} | Sender={Sender}", job.Uuid, job.Sender);
		}
	}

	private void ParseJobIfNotParsed(SpoolJob job, CancellationToken ct)
	{
		// Only NotParsed jobs are parsed, so jobs already parsed or marked Failed are not parsed
		// again.
		if (job.ParserResult == ParserResult.NotParsed)
		{
			try
			{
				// The path returned by ParseWithMetadata is deleted at once; only the metadata in
				// jobInfo is kept on the job.
				File.Delete(_jobParser.ParseWithMetadata(job.File, out var jobInfo, ct));
				job.JobInfo = jobInfo;
				_logger.LogInformation("Job parsed. | Uuid={Uuid} | JobInfo={JobInfo}", job.Uuid, JsonConvert.SerializeObject(job.JobInfo));
			}
			catch (Exception exc)
			{
				job.ParserResult = ParserResult.Failed;
				_logger.LogError("Job parsing failed. | Uuid={Uuid} | Error={Message}", job.Uuid, exc.Message);
			}
		}
	}

	private async Task<bool> CheckPolicyAsync(LocalJob job, CancellationToken ct)
	{
		_logger.LogDebug("Calling user policy service. | Uuid={Uuid} | Sender={Sender}", job.Uuid, job.Sender);

		// The request goes to the job's sender through the caller proxy, carrying the configured
		// ReleaseConditions and honouring the cancellation token.
		var response = await _localJobServiceProxy.CallAsync<PrintJobResponse>(job.Sender, x => x.PrintJobRequest(job, _optionsMonitor.CurrentValue.ReleaseConditions), cancellationToken: ct);

		_logger.LogDebug("User policy response received. | Uuid={Uuid} | Sender={Sender} | Response={Response}", job.Uuid, job.Sender, JsonConvert.SerializeObject(response));

		// Response fields are copied onto the job before the decision, so rejected jobs also carry
		// the user and account data.
		job.AccountReference = response.AccountReference;
		job.ProjectId = response.ProjectId;
		job.ReasonForRejection = response.RejectReason;
		job.UserId = response.UserId;
		job.UserName = response.UserName;

		if (job.ReasonForRejection is RejectReason.Ok)
		{
			return true;
		}

		// Skipped returns false silently; every other non-Ok reason is mapped to title and body
		// translation keys, which are sent to the sender.
		if (job.ReasonForRejection != RejectReason.Skipped)
		{
			var (TitleKey, BodyKey) = TranslationsConstants.RejectReason2TranslationKey[job.ReasonForRejection.Value];
			await _notificationProxy.SendNotificationAsyncWithoutThrow(job.Sender, TitleKey, BodyKey, new[] { job.Name });
		}

		return false;
	}

	private static LocalJob ConvertSpoolJobToLocal(SpoolJob job)
	{
		// Every converted job starts in HeldUntilRest with Source Fallback; policy fields such as
		// UserId are filled in later by CheckPolicyAsync.
		return new LocalJob
		{
			Uuid = job.Uuid,
			File = job.File,
			JobInfo = job.JobInfo,
			Computer = job.Computer,
			Sender = job.Sender,
			State = LocalJobState.HeldUntilRest,
			Name = job.Name,
			Queue = job.Queue,
			Source = LocalJobSource.Fallback,
			Size = job.Size,
			ReleaseOptions = job.ReleaseOptions
		};
	}

	/// <summary>
	/// disposedValue makes repeated calls do nothing; the options subscription is released only
	/// when disposing is true.
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				_optionsChanged?.Dispose();
			}
			disposedValue = true;
		}
	}

	public void Dispose()
	{
		// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
		Dispose(disposing: true);
		GC.SuppressFinalize(this);
	}
}
