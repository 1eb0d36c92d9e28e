/*
 * Assembles a snapshot of the client's basic configuration from app options, the configuration
 * manager, the hostname, the connection state and the print-server info provider. The only awaited
 * step is a short wait for server connection info. The central server's connection info is
 * included only when that wait succeeds and reports a central source.
 */
using DesktopClient.Service.Configuration;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Options;
using System.Threading;
using System;
using System.Threading.Tasks;

namespace DesktopClient.Service.Providers;

internal class BasicConfigurationProvider
{
	private readonly AppOptions _appOptions;
	private readonly ClientConfigurationManager _configurationManager;
	private readonly IPrintServerConnectionInfoProvider _printServerConnectionInfoProvider;
	private readonly IHostnameProvider _hostnameProvider;
	private readonly IClientConnectionStateProvider _connectionStateProvider;
	private readonly ServerConnectionProvider _serverConnectionProvider;

	public BasicConfigurationProvider(
		IOptions<AppOptions> appOptions,
		ClientConfigurationManager configurationManager,
		IPrintServerConnectionInfoProvider printServerConnectionInfoProvider,
		ServerConnectionProvider serverConnectionProvider,
		IHostnameProvider hostnameProvider,
		IClientConnectionStateProvider connectionStateProvider)
	{
		_appOptions = appOptions.Value;
		_configurationManager = configurationManager;
		_printServerConnectionInfoProvider = printServerConnectionInfoProvider;
		_hostnameProvider = hostnameProvider;
		_connectionStateProvider = connectionStateProvider;
		_serverConnectionProvider = serverConnectionProvider;
	}

	public async Task<BasicConfigurationInfo> GetBasicConfigurationInfoAsync()
	{
		ServerConnectionInfo? serverConnectionInfo = null;
		try
		{
			// The 100 ms token bounds the wait, so the snapshot comes back quickly even when no
			// server connection info exists yet. The empty catch swallows the cancellation or any
			// other failure and leaves serverConnectionInfo null.
			using var cts = new CancellationTokenSource(TimeSpan.FromMilliseconds(100));
			serverConnectionInfo = await _serverConnectionProvider.WaitForServerConnectionInfoAsync(cts.Token);
		}
		catch { }


		// The last argument is null when no info arrived or when the source is not central. The
		// null-conditional check guards the ConnectionInfo access, so a missing result never
		// dereferences null.
		return new BasicConfigurationInfo(_appOptions.FriendlyVersionName,
			_hostnameProvider.Hostname(),
			_configurationManager.ConfigurationName,
			_configurationManager.ConfigurationId,
			_connectionStateProvider.IsConnected,
			_printServerConnectionInfoProvider.ConnectionInfo,
			serverConnectionInfo?.IsCentral ?? false ? serverConnectionInfo.ConnectionInfo : null);
	}
}
