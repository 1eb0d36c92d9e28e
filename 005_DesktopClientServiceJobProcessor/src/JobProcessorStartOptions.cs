/*
 * Settings read once at startup and passed to the library's Start; the IPP server URL defaults to
 * a local loopback endpoint.
 */
using DesktopClient.Service.JobProcessor.JobParser;

namespace DesktopClient.Service.JobProcessor;

public sealed class JobProcessorStartOptions
{
    public string? LogFilePath { get; set; }
    public string? WatermarkFontFolderPath { get; set; }
    public Uri IppServerUrl { get; set; } = new Uri("ipp://127.0.0.1:8632/dc/ipp/");
    public ParsingMode ParsingMode { get; set; } = ParsingMode.Standard;
}
