/*
 * Reports a capture step, its printer, and percent done, defaulting to zero.
 */
using System.Diagnostics.CodeAnalysis;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public record CaptureProgress(
    CaptureState State,
    string? PrinterName,
    int Progress = 0
);
