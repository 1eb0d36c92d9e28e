/*
 * Fetches a GetPrintersResult for a provisioning context; the cancellation token may be omitted.
 */
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi.Models.PrinterProvisioning;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public interface IProvisioningPrintersProvider
{
    Task<GetPrintersResult> GetPrintersAsync(ProvisioningContext context, CancellationToken ct = default);
}
