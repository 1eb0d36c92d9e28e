namespace DesktopClient.Shared.Models;

/// <summary>
/// Outcome of printing a job on a fallback printer.
/// </summary>
public enum FallbackPrintingResult
{
    Printed,
    Rejected,
    Failed
}
