namespace DesktopClient.Shared.RestApi.Models.Accounts;

/// <summary>
/// BalanceInfo is CreditInfo for "credit" and QuotaInfo for "quota".
/// </summary>
public class AccountBalanceInfo(string accountType, List<Account> accounts, object balanceInfo)
{
    public string AccountType { get; } = accountType;
    public List<Account> Accounts { get; } = accounts;
    public object BalanceInfo { get; } = balanceInfo;
}
