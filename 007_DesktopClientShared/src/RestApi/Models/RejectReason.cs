namespace DesktopClient.Shared.RestApi.Models;

public enum RejectReason
{
    Ok,
    None,
    Unknown,
    Skipped,
    CanceledByUser,
    UserDidNotLogin,
    UserInteractionRequired,
    AccountingError,
    FallbackPrinterTimeout,
    OfflineNotSupported,
    NotEnoughCreditOnAccount,
    NotEnoughQuotaOnAccount,
    NotEnoughQuotaOnCreditAccount,
    NotAllowedColorPrintsByPolicy,
    NotAllowedSimplexPrintsByPolicy
}
