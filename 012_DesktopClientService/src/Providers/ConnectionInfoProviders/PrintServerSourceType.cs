/*
 * Two kinds of server source: a print server or a central server.
 */
namespace DesktopClient.Service.Providers.ConnectionInfoProviders
{
    public enum PrintServerSourceType
    {
        PrintServer,
        CentralServer
    }
}
