/*
 * Three browser-login stages; AwaitingBrowserOpen is the default value zero.
 */
namespace DesktopClient.Agent.Library.Providers.UI;

public enum BrowserLoginState
{
    AwaitingBrowserOpen,
    AwaitingAuthentication,
    FinishingAuthentication
}
