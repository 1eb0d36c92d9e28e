/*
 * Holds a settable Projects list alongside UpdateAsync, whose cancellation token is optional.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Agent.Library.SessionManagment.Repository;

public interface IUserProjectsRepository
{
    List<Project> Projects { get; set; }

    Task UpdateAsync(CancellationToken ct = default);
}
