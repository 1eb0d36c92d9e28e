/*
 * Supplies the list of server authenticators that the silent sign-in providers check. It loads the
 * list lazily and drops it when it may be stale. The first await of Authenticators runs
 * GetAuthenticatorsAsync. That method returns a fixed one-entry IWA collection for servers older
 * than 10.2.13, or otherwise fetches the list over the REST API. An authenticators-changed message
 * from the print server and the connection monitor's ServerWentOffline event both call Reset on
 * the lazy value, and Dispose removes both hookups.
 */
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models.Messages.Topics;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Authenticators;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Sellerex.Async;

namespace DesktopClient.Agent.Win.Providers.Authentication;

internal sealed class AuthenticatorsProviders : IDisposable
{
	/// <summary>
	/// Servers whose configured version is below this value, e.g. 10.2.12, get the default
	/// collection without a REST call. Version 10.2.13 itself is fetched.
	/// </summary>
	private readonly Version _endpointSupportedFrom = new Version(10, 2, 13);
	/// <summary>
	/// This single instance is returned on every call for older servers, so all callers share it.
	/// </summary>
	private readonly AuthenticatorsCollections _defaultAuthenticatorsCollection = new AuthenticatorsCollections(new List<Authenticator>(1)
	{
		new WindowsIntegratedAuthenticator("IWA", true)
	}, 1);

	private readonly IDisposable _authenticatorsChangedSubscription;
	private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
	private readonly Library.Services.ServerConfigService _serverConfigService;
	private readonly IServerConnectionMonitor _serverConnectionMonitor;
	private readonly ILogger<AuthenticatorsProviders> _logger;

	public AsyncLazyResetable<AuthenticatorsCollections> Authenticators { get; }

	public AuthenticatorsProviders(ILogger<AuthenticatorsProviders> logger, RestClientApiV3PrintServer restClientApiV3PrintServer,
		SubscriberProxy<IPrintServerMessagingClient> printServerMessagingClient, Library.Services.ServerConfigService serverConfigService, IServerConnectionMonitor serverConnectionMonitor)
	{
		_logger = logger;
		// With RetryOnFailure, a failed fetch is not kept as the result, and a later await runs
		// GetAuthenticatorsAsync again.
		Authenticators = new AsyncLazyResetable<AuthenticatorsCollections>(GetAuthenticatorsAsync, AsyncLazyFlags.RetryOnFailure);

		_authenticatorsChangedSubscription = printServerMessagingClient.Subscribe<object>(new AuthenticatorsChangedTopic(), OnAuthenticatorsChanged);
		_restClientApiV3PrintServer = restClientApiV3PrintServer;
		_serverConfigService = serverConfigService;
		_serverConnectionMonitor = serverConnectionMonitor;

		// Going offline clears the list, so the next await after reconnecting asks the server
		// again.
		_serverConnectionMonitor.ServerWentOffline += OnServerWentOffline;
	}

	private async Task<AuthenticatorsCollections> GetAuthenticatorsAsync()
	{
		// The version is read at fetch time, so after a Reset a server upgrade past 10.2.13
		// switches to the REST path.
		if (_serverConfigService.ServerConfig.Version < _endpointSupportedFrom)
		{
			return _defaultAuthenticatorsCollection;
		}

		var authenticators = await _restClientApiV3PrintServer.GetAuthenticators();

		// Only each entry's name and OAuth flag are logged, not the whole authenticator objects.
		_logger.LogInformation("List of authenticators received. | Authenticators={@Authenticators}", authenticators.Authenticators.Select(auth => new
		{
			Name = auth.Name,
			OauthEnabled = auth.OAuthEnabled
		}));

		return authenticators;
	}

	private void OnServerWentOffline(object? sender, EventArgs e)
	{
		Authenticators.Reset();
	}

	private void OnAuthenticatorsChanged(object obj)
	{
		_logger.LogDebug("Server authentication settings have been updated. The authenticator configuration cache has been cleared and reset.");
		Authenticators.Reset();
	}

	public void Dispose()
	{
		// Both registrations made in the constructor are undone here.
		_authenticatorsChangedSubscription.Dispose();
		_serverConnectionMonitor.ServerWentOffline -= OnServerWentOffline;
	}
}
