/*
 * Bundles the client's version, identity, configuration, print-server connection state and both
 * servers' connection details.
 */
using DesktopClient.Shared.Configuration;

namespace DesktopClient.Shared.Models
{
    public record BasicConfigurationInfo(string ClientVersion, string ClientId, string ConfigurationName, int? ConfigurationId, bool PrintServerConnected, ConnectionInfo PrintServerConnectionInfo, ConnectionInfo CentralServerConnectionInfo);
}
