/*
 * Record bundling a profile name and notes with a printer description.
 */
using PrinterDriverCore.Models;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;
public record PrinterCaptureRequest(string ProfileName, string Notes, PrinterInfo PrinterInfo);
