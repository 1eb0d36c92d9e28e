/*
 * Contract for local jobs: it picks a fallback printer for a job from the given candidate
 * printers, and it sends a print request under the given release conditions.
 */
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Shared.Services;

/// <summary>
/// Service to handle fallback queue jobs.
/// </summary>
public interface ILocalJobService
{
    Task<GetFallbackPrinterResponse> GetFallbackPrinter(LocalJob localJob, IEnumerable<Printer> printers);

    Task<PrintJobResponse> PrintJobRequest(LocalJob localJob, ReleaseConditions releaseConditions);
}
