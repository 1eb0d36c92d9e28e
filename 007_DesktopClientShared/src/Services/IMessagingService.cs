/*
 * Reports messaging status and can force the connection to reconnect.
 */
namespace DesktopClient.Shared.Services;

public interface IMessagingService
{
    Task<StatusInfo> StatusInfo();
    Task ForceReconnect();
}
