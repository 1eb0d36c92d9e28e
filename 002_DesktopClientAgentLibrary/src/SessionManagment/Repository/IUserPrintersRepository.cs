/*
 * Returns PrinterConfigurationInfo items asynchronously, either as held or after a forced update.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.SessionManagment.Repository;

public interface IUserPrintersRepository
{
    Task<IEnumerable<PrinterConfigurationInfo>> ForceUpdateAndGetPrintersAsync();
    Task<IEnumerable<PrinterConfigurationInfo>> GetPrintersAsync();
}
