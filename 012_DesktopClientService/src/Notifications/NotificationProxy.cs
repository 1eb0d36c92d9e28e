/*
 * Forwards translated notifications to a named agent through the IPC caller proxy for
 * INotificationService. Each method bounds the call by the configured IdleTimeout plus five
 * seconds, read fresh from the options monitor on every call. SendNotificationAsyncWithoutThrow
 * discards every exception so callers need no error handling. SendInteractiveNotificationAsync
 * returns the agent's boolean answer.
 */
using DesktopClient.Ipc.Server.Services;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Options;

namespace DesktopClient.Service.Notifications;

internal class NotificationProxy
{
    private readonly ICallerProxy<INotificationService> _callerProxy;
    private readonly IOptionsMonitor<GeneralOptions> _generalOptions;

    public NotificationProxy(ICallerProxy<INotificationService> callerProxy, IOptionsMonitor<GeneralOptions> generalOptions)
    {
        _callerProxy = callerProxy;
        _generalOptions = generalOptions;
    }

    public Task SendNotificationAsync(string agentName, string titleLangKey, string bodyLangKey, params string[] bodyParams)
    {
        // add 5 seconds for the timeout grace period
        var timeoutWithGrace = _generalOptions.CurrentValue.IdleTimeout.Add(TimeSpan.FromSeconds(5));

        return _callerProxy.CallAsync(agentName, x => x.SendNotification(new NotificationWithTranslationsKeys
        {
            TitleKey = titleLangKey,
            BodyKey = bodyLangKey,
            Bodyparam = bodyParams,
            Timeout = TimeSpan.FromSeconds(5)
        }), timeoutWithGrace);
    }

    public async Task SendNotificationAsyncWithoutThrow(string agentName, string titleLangKey, string bodyLangKey, params string[] bodyParams)
    {
        try
        {
            // add 5 seconds for the timeout grace period
            var timeoutWithGrace = _generalOptions.CurrentValue.IdleTimeout.Add(TimeSpan.FromSeconds(5));

            await _callerProxy.CallAsync(agentName, x => x.SendNotification(new NotificationWithTranslationsKeys
            {
                TitleKey = titleLangKey,
                BodyKey = bodyLangKey,
                Bodyparam = bodyParams,
                Timeout = TimeSpan.FromSeconds(5)
            }), timeoutWithGrace);
        }
        catch
        {
        }
    }

    public Task<bool> SendInteractiveNotificationAsync(string agentName, string titleLangKey, string bodyLangKey, string yesButtonText, string cancelButtonText, params string[] bodyParams)
    {
        // add 5 seconds for the timeout grace period
        var timeoutWithGrace = _generalOptions.CurrentValue.IdleTimeout.Add(TimeSpan.FromSeconds(5));
        return _callerProxy.CallAsync(agentName, x => x.SendInteractiveNotification(new NotificationWithTranslationsKeys
        {
            TitleKey = titleLangKey,
            BodyKey = bodyLangKey,
            YesButtonKey = yesButtonText,
            CancelButtonKey = cancelButtonText,
            Bodyparam = bodyParams,
            Timeout = _generalOptions.CurrentValue.IdleTimeout
        }), timeoutWithGrace, CancellationToken.None);
    }
}
