/*
 * Internal keys for login throttling, unexpected-error, busy-server and stopped-service messages.
 * A public class elsewhere shares this name, so the namespace decides which one a file uses.
 */
namespace DesktopClient.Agent.Library.Providers.UserErrorProviders;

internal static class WellKnownTranslationKeys
{
    public const string TooManyRequests = "Errors.Login.TooManyRequests";

    public const string UnexpectedError = "Errors.UnexpectedError";

    public const string ServerIsBusyOrUnavailable = "Errors.ServerIsBusyOrUnavailable";
    public const string DesktopClientServiceIsNotRunning = "Errors.DesktopClientServiceIsNotRunning";
}
