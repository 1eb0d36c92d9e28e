/*
 * Public translation keys for the printer-configuration operation and its failure notice, Yes and
 * Cancel button text, and login failure notices, including a timeout detail. It also covers the
 * system browser's success and error responses. Notices use separate Title and Detail keys.
 */
namespace DesktopClient.Agent.Library;

public static class WellKnownTranslationKeys
{
    public const string ConfiguringPrinters = "Operation.ConfiguringPrinters";

    public const string ConfiguringSystemPrintersFailedTitle = "Notification.ConfiguringPrintersFailed.Title";
    public const string ConfiguringSystemPrintersFailedDetail = "Notification.ConfiguringPrintersFailed.Detail";

    public const string Yes = "Button.Yes.Text";
    public const string Cancel = "Button.Cancel.Text";

    public const string LoginFailedTitle = "Notification.LoginFailed.Title";
    public const string LoginFailedDetail = "Notification.LoginFailed.Detail";
    public const string LoginFailedDetailTimeout = "Notification.LoginFailed.DetailTimeout";

    public const string SystemBrowserSuccessTitle = "SystemBrowser.SuccessResponse.Title";
    public const string SystemBrowserSuccessDetail = "SystemBrowser.SuccessResponse.Detail";
    public const string SystemBrowserFailedTitle = "SystemBrowser.ErrorResponse.Title";
    public const string SystemBrowserFailedDetail = "SystemBrowser.ErrorResponse.Detail";
}
