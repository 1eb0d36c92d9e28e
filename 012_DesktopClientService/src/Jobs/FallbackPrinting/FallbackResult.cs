/*
 * Holds the outcome of a fallback print attempt; RejectReason starts as Ok, and PrinterAddress is
 * declared non-null but stays null until assigned.
 */
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Service.Jobs.FallbackPrinting;

internal class FallbackResult
{
	public FallbackPrintingResult? FallbackPrintingResult { get; set; }
	public RejectReason? RejectReason { get; set; } = Shared.RestApi.Models.RejectReason.Ok;
	public bool StatisticsReportedByTerminal { get; set; }
	public string PrinterAddress { get; set; } = null!;
}
