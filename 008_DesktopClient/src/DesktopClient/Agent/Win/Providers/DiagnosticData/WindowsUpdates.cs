/*
 * Lists installed Windows hotfixes by querying WMI's Win32_QuickFixEngineering class and returns
 * each hotfix id with its install date as one diagnostic entry.
 */
using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers.SystemInfo;

namespace DesktopClient.Agent.Win.Providers.DiagnosticData;

internal class WindowsUpdates : IDiagnosticDataProvider
{
    private const string Key = "KbUpdates";

    public Task<Library.Providers.SystemInfo.DiagnosticData> GetDataAsync()
    {
        var kbUpdateList = new List<object>();

        // The searcher is disposed once enumeration ends. The property values are passed through
        // as returned by WMI, and an empty list results when there are no rows.
        using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_QuickFixEngineering"))
        {
            foreach (var update in searcher.Get())
            {
                kbUpdateList.Add(new
                {
                    HotFixID = update["HotFixID"],
                    InstalledOn = update["InstalledOn"]
                });
            }
        }

        return Task.FromResult(new Library.Providers.SystemInfo.DiagnosticData(Key, kbUpdateList));
    }
}
