/*
 * Three outcomes, with Cancelled as the default value zero.
 */
namespace DesktopClient.Agent.Library.Providers.AuthUrl;

public enum State
{
    Cancelled,
    Error,
    Success,
}
