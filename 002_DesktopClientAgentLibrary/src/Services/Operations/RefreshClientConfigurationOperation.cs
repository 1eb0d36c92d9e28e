/*
 * Asks the configuration service, through an IPC proxy, to refresh the client configuration, then
 * reports the result with a non-interactive notification. Success shows only a title, with no
 * detail text. An IpcException with error code 503 gets a server-busy message. Every other
 * exception, including any other IpcException, gets the generic unexpected-error message, and both
 * failure paths fall through to return false.
 */
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Services;

namespace DesktopClient.Agent.Library.Services.Operations;

public class RefreshClientConfigurationOperation : Operation
{
    private readonly ICallerProxy<IConfigurationService> _configurationService;
    private readonly NotificationProvider _notificationProvider;
    private readonly ITranslationProvider _translationProvider;

    public RefreshClientConfigurationOperation(
        ICallerProxy<IConfigurationService> configurationService,
        NotificationProvider notificationProvider,
        ITranslationProvider translationProvider)
    {
        _configurationService = configurationService;
        _notificationProvider = notificationProvider;
        _translationProvider = translationProvider;
    }

    public override string Name => "RefreshingClientConfiguration";

    public override string TranslatedName => _translationProvider.GetTranslation("Operation.RefreshingClientConfiguration");

    public override async Task<bool> RunAsync(CancellationToken ct)
    {
        try
        {
            // If cancellation surfaces here as an exception, the catch-all below reports it as an
            // unexpected error.
            await _configurationService.CallAsync(call => call.RefreshConfigurationAsync(), cancellationToken: ct);

            _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.ClientConfigurationRefreshed.Title"), null));

            return true;
        }
        catch (IpcException ipcException) when (ipcException.ErrorCode == 503)
        {
            _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.RefreshingClientConfigurationFailed.Title"), _translationProvider.GetTranslation("Errors.ServerIsBusyOrUnavailable")));
        }
        catch (Exception)
        {
            _notificationProvider.ShowNonInteractiveNotification(new Notification(_translationProvider.GetTranslation("Notification.RefreshingClientConfigurationFailed.Title"), _translationProvider.GetTranslation("Errors.UnexpectedError")));
        }

        // Reached only after one of the catches has shown its failure notification.
        return false;
    }
}
