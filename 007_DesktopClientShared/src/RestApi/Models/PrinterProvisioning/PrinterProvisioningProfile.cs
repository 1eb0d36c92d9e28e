/*
 * Immutable record wrapping the sequence of queues in one provisioning profile.
 */
using System.Collections.Generic;

namespace DesktopClient.Shared.RestApi.Models.PrinterProvisioning
{
    public record PrinterProvisioningProfile(
        IEnumerable<Queue> Queues);
}
