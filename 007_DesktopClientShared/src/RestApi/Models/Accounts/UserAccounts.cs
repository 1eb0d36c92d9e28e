namespace DesktopClient.Shared.RestApi.Models.Accounts;

/// <summary>
/// The user's accounts with the credit and quota switches that apply to the user.
/// </summary>
public class UserAccounts
{
    public AccountingEnabled Credit { get; set; } = new();
    public AccountingEnabled Quota { get; set; } = new();
    public List<Account> Accounts { get; set; } = [];
}

public class AccountingEnabled
{
    public bool Enabled { get; set; }
}
