/*
 * Keeps the logged-in user's accounts, and the balance entries built from them, as fetched from
 * the print server and adjusted locally after each job. UpdateAsync reads the server config and
 * clears both lists when credit, quota and client-icon accounting are all off. Otherwise it loads
 * the user's accounts and builds a quota entry plus one credit entry per credit account. Both
 * lists are replaced whole under one shared lock, and Update edits account limits in place under
 * that same lock. A server config change that flips credit/quota settings starts a background
 * UpdateAsync.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Services;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Shared.RestApi.Models.Payments;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.SessionManagment.Repository;

internal class UserAccountsRepository: IUserAccountsRepository
{
    public UserAccountsRepository(
        ILogger<UserAccountsRepository> logger,
        RestClientApiV3PrintServer restApiPrintServer,
        ServerConfigService serverConfigService,
        User user
    )
    {
        _logger = logger;
        _restApiPrintServer = restApiPrintServer;
        _serverConfigService = serverConfigService;
        _user = user;

        //Whenever the quota credit settings change, we need to update the accounts/limits
        _serverConfigService.ServerConfigChanged += OnServerConfigChanged;
    }

    /// <summary>
    /// Acts only on credit/quota setting changes; the refresh runs on the thread pool and its task
    /// is not awaited, so this handler returns at once.
    /// </summary>
    void OnServerConfigChanged(object? sender, ServerConfigChanged serverConfigChanged)
    {
        if (serverConfigChanged.CreditQuotaSettingsChanged)
        {
            _logger.LogDebug("Refreshing user accounts after enabling/disabling credit/quota on the server...");
            //Task.Run in order to await outside of the current thread
            Task.Run(() => UpdateAsync());
        }
    }

    readonly ILogger _logger;
    readonly RestClientApiV3PrintServer _restApiPrintServer;
    readonly ServerConfigService _serverConfigService;
    readonly User _user;
    /// <summary>
    /// Guards both list references and the in-place limit edits in Update; Monitor locks are
    /// reentrant, so Update can read Accounts while it already holds this lock.
    /// </summary>
    private readonly object _lock = new object();

    /// <summary>
    /// Null until the first UpdateAsync finishes, so Accounts returns null before then.
    /// </summary>
    List<Account> _accounts = null!;

    /// <summary>
    /// The lock only covers reading or swapping the reference; the list itself is returned
    /// directly, so callers share it and see later limit changes made by Update.
    /// </summary>
    public List<Account> Accounts
    {
        get
        {
            lock (_lock)
            {
                return _accounts;
            }
        }
        private set
        {
            lock (_lock)
            {
                _accounts = value;
            }
        }
    }

    private List<AccountBalanceInfo> _balances = null!;

    public List<AccountBalanceInfo> Balances
    {
        get
        {
            lock (_lock)
            {
                return _balances;
            }
        }
        private set
        {
            lock (_lock)
            {
                _balances = value;
            }
        }
    }

    /// <summary>
    /// Nothing is assigned until every server call has succeeded, so if a request throws or ct is
    /// cancelled, the previous lists stay in place.
    /// </summary>
    public async Task UpdateAsync(CancellationToken ct = default)
    {

        // Sets empty lists rather than null, so readers get nothing to enumerate after features
        // are turned off.
        Action clearAccounts = () =>
        {
            Accounts = new List<Account>();
            Balances = new List<AccountBalanceInfo>();
        };

        var config = _serverConfigService.ServerConfig;

        _logger.LogDebug("Updating user accounts... | CreditEnabled={CreditEnabled} | QuotaEnabled={QuotaEnabled}",
            config.Credit.Enabled, config.Quota.Enabled);

        //Accounts/Credit/Quota are not enabled on server
        if (!config.Credit.Enabled && !config.Quota.Enabled && config.Accounting.Mode != Shared.RestApi.Models.ServerConfig.AccountingMode.ClientIcon)
        {
            // Reached only when the server has credit and quota off and the accounting mode is not
            // ClientIcon; in ClientIcon mode the accounts are still fetched.
            clearAccounts();
            return;
        }

        //Update credit/quota
        var accounts = await _restApiPrintServer.GetUserAccounts(_user.Id, ct);

        // Per-user flags can be off while server-wide ones are on; in ClientIcon mode the method
        // goes on, ending with no balance entries but the full account list, so external accounts
        // are kept.
        if (!accounts.Quota.Enabled && !accounts.Credit.Enabled)
        {
            //Credit/Quota not enabled for the user being logged
            //the account list could contains only the external type accounts so
            //we need to check this.
            if (config.Accounting.Mode != Shared.RestApi.Models.ServerConfig.AccountingMode.ClientIcon)
            {
                clearAccounts();
                return;
            }
        }

        //Create balance info
        var balances = new List<AccountBalanceInfo>();

        //QUOTA
        if (accounts.Quota.Enabled)
        {
            // One combined quota entry covers every account marked IsQuota.
            var quotaInfo = await _restApiPrintServer.GetQuotaInfo(_user.Id, ct);
            balances.Add(new AccountBalanceInfo("quota",
                accounts.Accounts.Where(x => x.IsQuota).ToList(), quotaInfo));
        }

        //CREDIT
        if (accounts.Credit.Enabled)
        {
            // When using the 'external card' payment type we have to start a dummy payment session to get the
            // required data (in this case the credit balance).

            var creditAccounts = accounts.Accounts.Where(x => x.IsCredit).ToArray();
            // Credit accounts get one entry each, in account order, after the quota entry.
            var creditAccountBalanceInfos = await GetCreditAccountBalancesInfo(creditAccounts, ct);

            balances.AddRange(creditAccountBalanceInfos);
        }

        // Balances is set before Accounts, each under a separate lock acquisition, so a reader can
        // briefly see new balances alongside the old accounts.
        Balances = balances;
        Accounts = accounts.Accounts;
    }

    /// <summary>
    /// Applies a submitted job to the cached limits of the account whose Reference matches; Single
    /// throws if there is no such account or more than one.
    /// </summary>
    public void Update(Job job, string accountReference)
    {
        lock (_lock)
        {
            var account = Accounts.Single(x => x.Reference == accountReference);
            var usedPrice = 0.0;

            // The larger bound of the range is charged, e.g. Min 1.20 and Max 1.50 subtracts 1.50;
            // with no range the price stays 0.
            if (job.PriceRange is not null)
                usedPrice = Math.Max(job.PriceRange.Min, job.PriceRange.Max);

            // Credit accounts lose only price, and only when both a price limit and a price range
            // exist; other accounts lose pages, colour pages and price for whichever limits are
            // set. Nothing clamps the result, so limits can fall below zero.
            if (account.IsCredit)
            {
                if (account.Limits.Price is not null && job.PriceRange is not null)
                {
                    account.Limits.Price -= usedPrice;
                }
            }
            else if(account.Limits is not null)
            {
                if (account.Limits.Total is not null)
                    account.Limits.Total -= job.PageCount;

                if (account.Limits.Color is not null)
                    account.Limits.Color -= job.ColorCount;

                if (account.Limits.Mono is not null)
                    account.Limits.Mono -= job.PageCount;

                if (account.Limits.Price is not null)
                    account.Limits.Price -= usedPrice;
            }
        }
    }

    /// <summary>
    /// Awaits each account in turn and returns one "credit" entry per account.
    /// </summary>
    async Task<List<AccountBalanceInfo>> GetCreditAccountBalancesInfo(Account[] creditAccounts, CancellationToken ct = default)
    {
        var result = new List<AccountBalanceInfo>();

        foreach (var account in creditAccounts)
        {
            CreditInfo creditInfo;
            //We need to use payment provider to get the balance of this users/credit-account
            if (account.IsExternalAccount)
            {
                // External accounts keep their balance with a payment provider, so a payment
                // session is started for each one only to read the balance it returns.
                var creditSession = await _restApiPrintServer.StartPaymentSession<CreditSession>(new PaymentSession
                {
                    Username = _user.Username,
                    Reference = account.Reference,
                }, ct);

                creditInfo = new CreditInfo()
                {
                    Balance = creditSession.Balance
                };
            }
            else
            {
                // Internal accounts use the cached price limit as the balance, 0 when it is unset.
                creditInfo = new CreditInfo()
                {
                    Balance = new CreditBalance()
                    {
                        Amount = account.Limits.Price.GetValueOrDefault()
                    }
                };
            }


            result.Add(new AccountBalanceInfo("credit", new List<Account> { account }, creditInfo));
        }

        return result;
    }
}
