/*
 * Event arguments that carry one HostedServiceState value to subscribers.
 */
namespace DesktopClient.Shared.Models.IpcEvents;

public class DesktopClientServiceStateChanged : EventArgs
{
	public HostedServiceState HostedServiceState { get; init; }
}
