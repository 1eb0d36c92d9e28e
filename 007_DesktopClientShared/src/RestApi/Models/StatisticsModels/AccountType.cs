namespace DesktopClient.Shared.RestApi.Models.StatisticsModels;

public enum AccountType
{
    UserPayment,
    Quota,
    CostCenter
}
