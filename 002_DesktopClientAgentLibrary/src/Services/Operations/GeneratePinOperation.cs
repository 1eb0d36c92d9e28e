/*
 * Requests a new PIN for one user from the print server and tells the user the result with a
 * non-interactive notification. The user comes from the constructor, which OperationsFactory fills
 * from a per-operation lifetime scope. RunAsync returns true only when the server call succeeds.
 * Forbidden, unauthorized, throttled and any other failure each get their own translated error
 * text under a shared failure title, and each returns false.
 */
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Shared.Exceptions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Exceptions;
using System.Net;
using DesktopClient.Shared.RestApi.Models.Users;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.Operations;

public class GeneratePinOperation : Operation
{
    private readonly ILogger<GeneratePinOperation> _logger;
    private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
    private readonly User _user;
    private readonly ITranslationProvider _translationProvider;
    private readonly NotificationProvider _notificationProvider;

    public override string Name => "GeneratePin";
    /// <summary>
    /// The translation is looked up on each read rather than stored at construction.
    /// </summary>
    public override string TranslatedName => _translationProvider.GetTranslation("Operation.GeneratingPin");

    public GeneratePinOperation(ILogger<GeneratePinOperation> logger, RestClientApiV3PrintServer restClientApiV3PrintServer, ITranslationProvider translationProvider, NotificationProvider notificationProvider, User user)
    {
        _logger = logger;
        _restClientApiV3PrintServer = restClientApiV3PrintServer;
        _user = user;
        _translationProvider = translationProvider;
        _notificationProvider = notificationProvider;
    }

    public override async Task<bool> RunAsync(CancellationToken ct)
    {
        // pin is assigned only inside the try, and every catch returns, so reaching the success
        // notification means it holds the server's reply.
        UserPin pin;

        try
        {
            // The when-filters check the status code before a handler is chosen, so an
            // HttpRequestExtendedException with any other status, such as 500, skips both filtered
            // catches and reaches the final catch-all with the unexpected-error text.
            pin = await _restClientApiV3PrintServer.GeneratePin(_user.Id, ct);
        }
        catch (HttpRequestExtendedException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.GeneratingPinFailed.Title"), _translationProvider.GetTranslation("Errors.RequestDenied")));
            return false;
        }
        catch (HttpRequestExtendedException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.GeneratingPinFailed.Title"), _translationProvider.GetTranslation("Errors.UserUnauthorized")));
            return false;
        }
        catch (TooManyRequestsException)
        {
            _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.GeneratingPinFailed.Title"), _translationProvider.GetTranslation("Errors.RequestsBlockedDueToFailedAttempts")));
            return false;
        }
        catch (Exception ex)
        {
            // This catch takes every exception not matched above. If the call throws
            // OperationCanceledException on cancellation, it is also reported here as an
            // unexpected error.
            _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.GeneratingPinFailed.Title"), _translationProvider.GetTranslation("Errors.UnexpectedError")));
            return false;
        }

        // The translated detail text receives the PIN as its {0} argument.
        _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.PinGenerated.Title"), string.Format(_translationProvider.GetTranslation("Notification.PinGenerated.Detail"), pin.Pin)));

        return true;
    }

}
