/*
 * Fixed list of account view models built from a given set of accounts. Each account is converted
 * through an AccountConvertor that wraps the supplied formatter. The optional job is passed along
 * with each account. The converted sequence fills Data when the base constructor runs, and
 * initialization loads nothing further.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Sources;

public class AccountListDataSource : ListDataSource<AccountViewModel, string>
{
    public AccountListDataSource(
        ILogger logger, 
        IUiThreadProvider uiThreadProvider, 
        IEnumerable<Account> accounts,
        AccountFormatter accountFormatter,
        Job job = null)
        : base(logger, uiThreadProvider, CreateData(accounts, accountFormatter, job))
    {
    }

    private static IEnumerable<AccountViewModel> CreateData(
        IEnumerable<Account> accounts,
        AccountFormatter accountFormatter,
        Job job)
    {
        var accountConvertor = new AccountConvertor(accountFormatter);
        // Select is deferred, so conversion happens when the base class enumerates the sequence.
        return accounts.Select(account => accountConvertor.ConvertAccount(account, job));
    }
    protected override Task InitializeDataAsync()
    {
        return Task.CompletedTask;
    }
}
