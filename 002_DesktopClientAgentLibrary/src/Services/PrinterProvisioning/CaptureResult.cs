/*
 * A capture outcome, plus the failing request and exception when a step fails.
 */
using System.Diagnostics.CodeAnalysis;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public record CaptureResult(
    CaptureResultType Result,
    PrinterCaptureRequest? FailedPrinter = null,
    Exception? Exception = null
);
