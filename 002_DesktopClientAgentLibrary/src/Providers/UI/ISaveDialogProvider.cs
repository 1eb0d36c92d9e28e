/*
 * Shows a save dialog seeded with folder, file name and optional key/value filters, returning a
 * string.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Providers.UI;

public interface ISaveDialogProvider
{
    Task<string> ShowAsync(string defaultFolder, string defaultFileName, params KeyValuePair<string, string>[] filters);
}
