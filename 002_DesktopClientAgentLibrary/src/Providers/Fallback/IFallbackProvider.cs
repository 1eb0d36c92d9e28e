/*
 * Given one local job and candidate printers, asynchronously returns the fallback printer
 * response.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Agent.Library.Providers.Fallback;

public interface IFallbackProvider
{
    Task<GetFallbackPrinterResponse> GetFallbackPrinterAsync(LocalJob localJob, IEnumerable<Printer> printers);
}
