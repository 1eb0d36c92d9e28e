/*
 * Supplies DiagnosticData asynchronously through a single method.
 */
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Providers.SystemInfo;

public interface IDiagnosticDataProvider
{
    Task<DiagnosticData> GetDataAsync();
}
