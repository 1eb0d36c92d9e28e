/*
 * Asks the user either to log in, giving a UserSession from RequestOptions, or to reauthenticate,
 * giving an AuthenticationResult. Both tokens may be omitted.
 */
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.SessionManagment;

namespace DesktopClient.Agent.Library.Providers.UI;

public interface ILoginProvider
{
    Task<UserSession> RequestUserToLoginAsync(RequestOptions requestOptions, CancellationToken ct = default);
    Task<AuthenticationResult> RequestUserToReauthenticateAsync(CancellationToken ct = default);
}
