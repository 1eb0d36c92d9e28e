/*
 * Turns login failures into translated warning or error dialogs, each titled with the login-failed
 * text. Swipe-card errors are split into rate limiting, an unreachable host, and everything else,
 * which is reported as an invalid card. Code authorization errors are split into an
 * unprocessable-entity response, an unreachable host, and unexpected errors. OAuth error results
 * show their own description when one is present.
 */
using DesktopClient.Shared.Providers;
using System.Net;
using System.Net.Http;
using DesktopClient.Agent.Library.Providers.AuthUrl;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.RestApi.Exceptions;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.Providers.UserErrorProviders;

/// <inheritdoc cref="IUserErrorProvider" />
/// <summary>
/// This class provides error handling logic related to user login
/// </summary>
public class LoginUserErrorProvider : IUserErrorProvider
{
    /// <summary>
    /// Translation keys that are looked up on each call to build the dialog title and messages.
    /// </summary>
    public const string LoginFailedTranslationKey = "Errors.Login.LoginFailed";
    public const string InvalidUserTrnaslationKey = "Errors.Login.InvalidUser";
    public const string InvalidCardTranslationKey = "Errors.Login.InvalidCard";

    private readonly ITranslationProvider _translationProvider;
    private readonly IDialogBoxProvider _messageBoxProvider;

    public LoginUserErrorProvider(ITranslationProvider translationProvider, IDialogBoxProvider messageBoxProvider)
    {
        _translationProvider = translationProvider;
        _messageBoxProvider = messageBoxProvider;
    }

    public Task ProcessExceptionSwipeCard(IWindow? window, Exception ex)
    {
        switch (ex)
        {
            case TooManyRequestsException tooManyRequestsException:
                // RetryAfter is converted to local time, and only its time part, in long form, is
                // inserted into the translated message.
                var formattedMessage = string.Format(_translationProvider.GetTranslation("Errors.Login.TooManyRequests"),
                    tooManyRequestsException.RetryAfter.LocalDateTime.ToLongTimeString());
                return _messageBoxProvider.ShowMessageDialogAsync(window, _translationProvider.GetTranslation(LoginFailedTranslationKey), formattedMessage, DialogBoxType.Warning);
            // Checked after the rate-limit case, so a too-many-requests exception never reaches
            // it.
            case var _ when ex.IsHostUnavailableException():
                return _messageBoxProvider.ShowMessageDialogAsync(window, _translationProvider.GetTranslation(LoginFailedTranslationKey), _translationProvider.GetTranslation("Errors.ServerIsBusyOrUnavailable"), DialogBoxType.Warning);
            default:
                // Any other exception is reported as an invalid card.
                return _messageBoxProvider.ShowMessageDialogAsync(window, _translationProvider.GetTranslation(LoginFailedTranslationKey), _translationProvider.GetTranslation(InvalidCardTranslationKey),
                    DialogBoxType.Warning);
        }
    }

    public Task ProcessExceptionAuthorizationWithCode(IWindow? window, Exception ex)
    {
        switch (ex)
        {
            // A 422 response is shown as an invalid user.
            case HttpRequestExtendedException { StatusCode: HttpStatusCode.UnprocessableEntity }:
                return _messageBoxProvider.ShowMessageDialogAsync(window, _translationProvider.GetTranslation(LoginFailedTranslationKey), _translationProvider.GetTranslation(InvalidUserTrnaslationKey),
                    DialogBoxType.Warning);
            // The host check applies only to HttpRequestExtendedException; other exception types
            // go to the unexpected-error message even when the host check would match.
            case HttpRequestExtendedException when ex.IsHostUnavailableException():
                return _messageBoxProvider.ShowMessageDialogAsync(window, _translationProvider.GetTranslation(LoginFailedTranslationKey), _translationProvider.GetTranslation("Errors.ServerIsBusyOrUnavailable"), DialogBoxType.Warning);
            default:
                return _messageBoxProvider.ShowMessageDialogAsync(window, _translationProvider.GetTranslation(LoginFailedTranslationKey), _translationProvider.GetTranslation("Errors.UnexpectedError"), DialogBoxType.Warning);
        }
    }

    public Task ProcessOAuthErrorResult(IWindow? window, ParsingResult result)
    {
        // A null or empty description falls back to the unexpected-error text; this dialog is of
        // type Error rather than Warning.
        return _messageBoxProvider.ShowMessageDialogAsync(window, _translationProvider.GetTranslation(LoginFailedTranslationKey),
            string.IsNullOrEmpty(result.ErrorDescription) ? _translationProvider.GetTranslation("Errors.UnexpectedError") : result.ErrorDescription, DialogBoxType.Error);
    }
}
