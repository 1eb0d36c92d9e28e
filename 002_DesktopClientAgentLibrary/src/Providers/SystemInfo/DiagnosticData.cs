/*
 * Key/value pair that one diagnostic provider adds to the collected report.
 */
namespace DesktopClient.Agent.Library.Providers.SystemInfo;

public record DiagnosticData(string Key, object Value);
