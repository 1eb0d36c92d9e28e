/*
 * Holds what a fallback strategy needs to release a job: the target printer, optional job-release
 * parameters, and flags for pull printing and terminal accounting.
 */
using DesktopClient.Service.JobProcessor.JobReleaser;
using DesktopClient.Shared.RestApi.Models;
using JetBrains.Annotations;

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal class ReleaseInfo
{
    [NotNull]
    public Printer? Printer { get; init; } = null;
    [CanBeNull]
    public JobReleaserParams? JobReleaseParams { get; init; } = null;

    public bool PullPrint { get; set; }
    public bool AccountedByTerminal { get; set; }
}
