/*
 * Shows error dialogs for failures while capturing printer drivers: the desktop service being
 * unreachable, updating the driver list, and failed per-printer capture steps. Each method chooses
 * a translated title and then a message saying that the server is busy or unavailable, that the
 * service is not running, or that an unexpected error occurred. Capture results are mapped by type
 * to a title that names the failed printer profile. Result types outside the three failures
 * produce no dialog.
 */
using DesktopClient.Shared.Providers;
using DesktopClient.Ipc.Client;
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Agent.Library.Window;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.Providers.UserErrorProviders;

public class UploadDriversUserErrorProvider : IUserErrorProvider
{
    /// <summary>
    /// Keys of the dialog titles; both are passed to the translation provider on every call.
    /// </summary>
    private const string UpdatingDriverListFailedTranslationKey = "Errors.CaptureDrivers.UpdatingDriverListFailed";
    private const string GettingPrintersInfoFailedTranslationKey = "Errors.CaptureDrivers.GettingPrintersInfoFailed.Title";

    private readonly ITranslationProvider _translationProvider;
    private readonly IDialogBoxProvider _messageBoxProvider;

    public UploadDriversUserErrorProvider(ITranslationProvider translationProvider, IDialogBoxProvider messageBoxProvider)
    {
        _translationProvider = translationProvider;
        _messageBoxProvider = messageBoxProvider;
    }

    public Task ProcessDesktopServiceException(IWindow? window, Exception ex)
    {
        switch (ex)
        {
            // A client that is not connected to the service gets the service-not-running message;
            // every other exception is reported as unexpected under the same title.
            case ClientIsNotConnectedException:
                return _messageBoxProvider.ShowMessageDialogAsync(window, string.Format(_translationProvider.GetTranslation(GettingPrintersInfoFailedTranslationKey)),
                    _translationProvider.GetTranslation("Errors.DesktopClientServiceIsNotRunning"), DialogBoxType.Error);
            default:
                return _messageBoxProvider.ShowMessageDialogAsync(window, string.Format(_translationProvider.GetTranslation(GettingPrintersInfoFailedTranslationKey)),
                    _translationProvider.GetTranslation("Errors.UnexpectedError"), DialogBoxType.Error);
        }
    }

    public Task ProcessExceptionUpdatingDriverList(IWindow? window, Exception ex)
    {
        switch (ex)
        {
            // The host check comes first, so only exceptions it does not match are reported as
            // unexpected.
            case var _ when ex.IsHostUnavailableException():
                return _messageBoxProvider.ShowMessageDialogAsync(window, string.Format(_translationProvider.GetTranslation(UpdatingDriverListFailedTranslationKey)), _translationProvider.GetTranslation("Errors.ServerIsBusyOrUnavailable"), DialogBoxType.Error);
            default:
                return _messageBoxProvider.ShowMessageDialogAsync(window, string.Format(_translationProvider.GetTranslation(UpdatingDriverListFailedTranslationKey)), _translationProvider.GetTranslation("Errors.UnexpectedError"), DialogBoxType.Error);
        }
    }

    /// <summary>
    /// Each failure type formats its translated title with the failed printer's ProfileName, then
    /// delegates to the private overload with the capture's exception.
    /// </summary>
    public Task ProcessException(IWindow? window, CaptureResult captureResult)
    {
        // Result types other than the three failures complete at once without showing a dialog.
        Task HandleUnknownCaptureResult(CaptureResultType result)
        {
            return Task.CompletedTask;
        }

        return captureResult.Result switch
        {
            CaptureResultType.FailedExportingPrinter => ProcessException(window, string.Format(_translationProvider.GetTranslation("Errors.CaptureDrivers.ExportingPrinterFailed"),
                captureResult.FailedPrinter.ProfileName), captureResult.Exception),
            CaptureResultType.FailedUploadingDriver => ProcessException(window, string.Format(_translationProvider.GetTranslation("Errors.CaptureDrivers.UploadingDriverFailed"),
                captureResult.FailedPrinter.ProfileName), captureResult.Exception),
            CaptureResultType.FailedUploadingConfiguration => ProcessException(window,
                string.Format(_translationProvider.GetTranslation("Errors.CaptureDrivers.UploadingPrinterConfigurationFailed"),
                    captureResult.FailedPrinter.ProfileName), captureResult.Exception),
            _ => HandleUnknownCaptureResult(captureResult.Result)
        };
    }
    
    /// <summary>
    /// Shared by the three capture failures. It shows the server-unavailable message when the host
    /// check matches the exception, otherwise the unexpected-error message, both as Error dialogs.
    /// </summary>
    private Task ProcessException(IWindow? window, string title, Exception ex)
    {
        switch (ex)
        {
            case var _ when ex.IsHostUnavailableException():
                return _messageBoxProvider.ShowMessageDialogAsync(window, title,
                    _translationProvider.GetTranslation("Errors.ServerIsBusyOrUnavailable"), DialogBoxType.Error);
            default:
                return _messageBoxProvider.ShowMessageDialogAsync(window, title,
                    _translationProvider.GetTranslation("Errors.UnexpectedError"), DialogBoxType.Error);
        }
    }
}
