/*
 * Exposes the current state of the hosted service.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Shared.Services;

public interface IPlatformService
{
    HostedServiceState GetState();
}
