/*
 * Keeps the fallback print queues loaded from the print server's REST endpoint and raises
 * SynchronizationRequested when fallback printing is switched on or the base class signals a
 * needed refresh. The server sync then calls HandleServerSynchronizationAsync, which reloads the
 * queues.
 */
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Repository;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sellerex.Options;

namespace DesktopClient.Service.Jobs.FallbackPrinting
{
	internal class FallbackQueuesRepository : BaseQueuesRepository, IServerSyncParticipant
	{
		private readonly IDisposable _optionsChanged;
		/// <summary>
		/// Starts false and changes only in the options callback, so the first change notification
		/// that reports Enabled true counts as an off-to-on transition.
		/// </summary>
		private bool _fallbackEnabled = false;

		public event EventHandler<NeedsServerSyncEventArgs>? SynchronizationRequested;

		public FallbackQueuesRepository(ILogger<BaseQueuesRepository> logger, RestClientApiV3PrintServer restClient,
			IPrintServerMessagingClient messagingClient, OptionsMonitorExtended<FallbackPrintingOptions> options)
			: base(logger, restClient.GetQueues, messagingClient)
		{
			_optionsChanged = options.OnChange(OnFallbackOptionsChanged);
		}

		private void OnFallbackOptionsChanged(FallbackPrintingOptions options)
		{
			var oldValue = _fallbackEnabled;
			_fallbackEnabled = options.Enabled;
			// Otherwise when fallback printing is off, queues will never be refreshed
			if (oldValue == false && _fallbackEnabled == true)
			{
				// The flag passed is true only on this off-to-on transition; the refresh path
				// passes false.
				SynchronizationRequested?.Invoke(this, new NeedsServerSyncEventArgs(true));
			}
		}

		public Task HandleServerSynchronizationAsync(HandleServerSynchronizationParams handleServerSynchronizationParams, CancellationToken ct)
		{
			return GetQueuesAsync();
		}

		protected override void OnQueuesRefreshNeeded()
		{
			SynchronizationRequested?.Invoke(this, new NeedsServerSyncEventArgs(false));
		}

		protected override void Dispose(bool disposing)
		{
			// The options subscription is released before the base class disposes its own
			// resources.
			_optionsChanged.Dispose();
			base.Dispose(disposing);
		}
	}
}
