/*
 * Three question outcomes, with Delete as the default value zero.
 */
namespace DesktopClient.Agent.Library.Providers.UI;

public enum QuestionResult
{
    Delete,
    Ok,
    UserLoggedOut,
}
