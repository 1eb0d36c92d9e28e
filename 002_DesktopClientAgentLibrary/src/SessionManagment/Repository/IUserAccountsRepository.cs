/*
 * Exposes accounts and balances as lists, updated wholesale by UpdateAsync or by Update with one
 * job and an account reference.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Agent.Library.SessionManagment.Repository;

public interface IUserAccountsRepository
{
    List<Account> Accounts { get; }
    List<AccountBalanceInfo> Balances { get; }
    Task UpdateAsync(CancellationToken ct = default);

    void Update(Job job, string accountReference);
}
