/*
 * Three asynchronous, token-cancellable ways to get an AuthenticationResult: from a card string,
 * from authorization-code parameters, or from a sign-in limited by a browser timeout.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Providers.Authentication;

public interface IAuthenticationProvider
{
    Task<AuthenticationResult> WithIdCardAsync(string card, CancellationToken cancellationToken);
    Task<AuthenticationResult> WithAuthorizationCodeAsync(AuthorizationCodeParams authorizationCodeParams, CancellationToken cancellationToken);
    Task<AuthenticationResult> WithSignInAsync(System.TimeSpan browserTimeout, CancellationToken cancellationToken);
}
