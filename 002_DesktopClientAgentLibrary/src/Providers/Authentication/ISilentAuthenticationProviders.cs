/*
 * Single entry point for a silent authentication attempt; callers may omit the token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Providers.Authentication;

public interface ISilentAuthenticationProviders
{
    Task<AuthenticationResult> TryToAuthenticateSilently(CancellationToken ct = default);
}
