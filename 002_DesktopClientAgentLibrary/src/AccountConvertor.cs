/*
 * Turns account and balance models into view models for display, with AccountFormatter supplying
 * the text and flags. ConvertAccount and ConvertBalance both choose their output by matching the
 * type string exactly, and throw ArgumentException for any other value. A credit balance becomes
 * one view model, while a quota balance becomes one view model per quota group, each holding a row
 * per quota.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Agent.Library;

public class AccountConvertor
{
    private readonly AccountFormatter _accountFormatter;

    public AccountConvertor(AccountFormatter accountFormatter)
    {
        _accountFormatter = accountFormatter;
    }

    public AccountViewModel ConvertAccount(Account account, Job job)
    {
        // "credit" uses the credit text and the static credit-limit check. "costCenter" and
        // "quota" share the quota text and the printing-disabled flag. Any other string, including
        // a different casing, throws.
        return account.Type switch
            {
                "credit" => new AccountViewModel(account.Reference, 
                                                           account.Name, 
                                                           _accountFormatter.GetCredit(account, job),
                                                           account.Type,
                                                           AccountFormatter.IsCreditLimitReached(account, job)),
                "costCenter" or "quota" 
                => new AccountViewModel(account.Reference, 
                                        account.Name, 
                                        _accountFormatter.GetQuota(account, job),
                                        account.Type,
                                        _accountFormatter.IsPrintingDisabled(account, job)),
                _ => throw new ArgumentException($"Value {account.Type} is not supported")
            };
    }

    /// <summary>
    /// Quota results come from an iterator, so errors inside ConvertQuotaBalance, such as a failed
    /// cast, only surface when the caller enumerates the result.
    /// </summary>
    public IEnumerable<BalanceViewModel> ConvertBalance(AccountBalanceInfo accountBalanceInfo)
    {
        return accountBalanceInfo.AccountType switch
        {
            "credit"
                => [ConvertCreditBalance(accountBalanceInfo)],

            // Two or more quotas in one group are displayed as one line. 
            "quota" => ConvertQuotaBalance(accountBalanceInfo),

            //NOTE: There is no ViewModel for account type CostCenter.
            _ => throw new ArgumentException($"Value {accountBalanceInfo.AccountType} is not supported")
        };
    }

    private CreditBalanceViewModel ConvertCreditBalance(AccountBalanceInfo accountBalanceInfo)
    {
        // Assumes that a "credit" entry always carries a CreditInfo. Any other type throws
        // InvalidCastException.
        var balanceInfo = (CreditInfo)accountBalanceInfo.BalanceInfo;
        // Single requires exactly one account. Zero or several accounts throw
        // InvalidOperationException.
        var creditName = _accountFormatter.GetCreditName(accountBalanceInfo.Accounts.Single());
        var creditBalance = _accountFormatter.GetCreditBalance(balanceInfo);
        // The flag is true only for a strictly positive balance, so an amount of 0 gives false.
        return new CreditBalanceViewModel(creditName, creditBalance, null, balanceInfo.Balance.Amount > 0);
    }

    private IEnumerable<BalanceViewModel> ConvertQuotaBalance(AccountBalanceInfo accountBalanceInfo)
    {
        // GroupBy keeps the groups in the order in which each QuotaGroupId first appears.
        var quotaGroups = ((QuotaInfo)accountBalanceInfo.BalanceInfo).Quotas.GroupBy(quota => quota.QuotaGroupId);

        foreach (var group in quotaGroups)
        {
            // The group header takes the name of its first quota and has empty texts and a false
            // flag. The actual values sit in the per-quota rows.
            var name = group.First().Name;
            yield return new QuotaBalanceViewModel(name,
                            string.Empty,
                            string.Empty,
                            false,
                            group.Select(x => ConvertQuota(x)).ToList());
        }
    }

    private BalanceViewModel ConvertQuota(Quota quota)
    {
        // Remaining quota is limit plus boost minus counter. For example, limit 100, boost 20 and
        // counter 110 leave 10, which gives true, while a counter of 120 leaves 0, which gives
        // false.
        return new BalanceViewModel(_accountFormatter.GetQuotaCounterName(quota),
                                    _accountFormatter.GetQuotaBalance(quota),
                                    _accountFormatter.GetQuotaTooltip(quota),
                                    (quota.CounterLimit + quota.TotalBoost - quota.CounterValue) > 0);
    }
}
