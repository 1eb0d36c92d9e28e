/*
 * Builds a single "System" diagnostic entry as an anonymous object. It covers OS version and
 * platform, runtime identifier, architecture, cultures, time zone, uptime, memory use of this
 * process and the machine name. All values are read synchronously, and the task is already
 * complete when returned.
 */
using System;
using System.Threading.Tasks;
using System.Diagnostics;
using Humanizer;
using System.Runtime.InteropServices;
using System.Globalization;

namespace DesktopClient.Agent.Library.Providers.SystemInfo;

internal class OperatingSystemDataProvider : IDiagnosticDataProvider
{
    const string Key = "System";
    public Task<DiagnosticData> GetDataAsync()
    {
        var memory = GetMemoryInfo();

        // Anonymous types keep the nested structure for serialization without declaring model
        // classes.
        var value = new
        {
            CommonOSInfo = new
            {
                OsVersion = Environment.OSVersion.Version,
                Os = Environment.OSVersion.Platform.ToString()
            },
            RuntimeIdentifier = RuntimeInformation.RuntimeIdentifier,
            Arch = RuntimeInformation.OSArchitecture.ToString(),
            InstalledUI = CultureInfo.InstalledUICulture,
            CurrentUI = CultureInfo.CurrentUICulture,
            CurrentCulture = CultureInfo.CurrentCulture,
            LocalTimezone = TimeZoneInfo.Local.StandardName,
            Started = TimeSpan.FromMilliseconds(Environment.TickCount64).Humanize(),
            Memory = memory,
            MachineName = Environment.MachineName
        };
        // Task.FromResult fits the async interface without doing any asynchronous work.
        return Task.FromResult(new DiagnosticData(Key, value));
    }

    private object GetMemoryInfo()
    {
        // Memory figures describe the current process, not the whole machine.
        var process = Process.GetCurrentProcess();
        // Humanizer's Bytes().ToString() turns raw byte counts into readable size strings, so the
        // values are text, not numbers.
        return new
        {
            Private = process.PrivateMemorySize64.Bytes().ToString(),
            Working = process.WorkingSet64.Bytes().ToString(),
        };
    }
}
