/*
 * Adapts the WebSocket client to the monitor interface. Every client disconnection is re-raised as
 * ServerWentOffline with this monitor as the sender, and waiting for a connection is passed
 * straight to the client.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Service.Messaging.Client;
using DesktopClient.Shared.Configuration;

namespace DesktopClient.Service.Server
{
	internal class ServerConnectionMonitor: IServerConnectionMonitor
	{
		public event EventHandler ServerWentOffline;

		private readonly IPrintServerWebSocketClient _websocketClient;
		
		public ServerConnectionMonitor(IPrintServerWebSocketClient websocketClient)
		{
			_websocketClient = websocketClient;
			_websocketClient.ClientDisconnected += (_, _) => ServerWentOffline?.Invoke(this, EventArgs.Empty);
		}
		public Task WaitForConnectedAsync(CancellationToken ct = default)
		{
			return _websocketClient.WaitForConnectedState(ct);
		}
	}
}
