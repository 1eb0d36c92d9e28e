/*
 * Lets callers start and stop a print monitor asynchronously and change its parser and port
 * settings while it runs.
 */
namespace DesktopClient.PrintMonitor;

internal interface IPrintMonitor
{
    Task StartAsync();
    Task StopAsync();
    void SetSettings(bool parserEnabled, string[] monitoredPorts);
}
