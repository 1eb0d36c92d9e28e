using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;

/// <summary>
/// Where a fallback job is sent on the printer: protocol, port and, for LPR, the queue.
/// </summary>
public record DevicePort(PrintingProtocol Protocol, int Port, string? Queue);
