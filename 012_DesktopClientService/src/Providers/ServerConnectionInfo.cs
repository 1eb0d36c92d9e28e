/*
 * Pairs connection info with the source it came from; IsCentral is true only for CentralServer
 * sources.
 */
namespace DesktopClient.Service.Providers;

using DesktopClient.Service.Providers.ConnectionInfoProviders;
using DesktopClient.Shared.Configuration;

internal class ServerConnectionInfo
{
	public ConnectionInfo ConnectionInfo { get; set; }
	public PrintServerSourceType ServerSourceType { get; set; }
	public bool IsCentral => ServerSourceType == PrintServerSourceType.CentralServer;
}
