/*
 * Contract for asynchronously checking whether the print server meets the required version.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Service.CompatibilityChecker
{
    internal interface ICompatibilityChecker
    {
        Task<CompatiblityCheckResult> IsCompatibleAsync();
    }
}
