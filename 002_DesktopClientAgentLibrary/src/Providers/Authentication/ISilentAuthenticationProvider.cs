/*
 * One silent authenticator, with an unsigned Priority, an availability check and a cancellable
 * attempt.
 */
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Providers.Authentication;

public interface ISilentAuthenticationProvider
{
    uint Priority { get; }
    Task<AuthenticationResult> TryToAuthenticateSilently(CancellationToken ct);
    Task<bool> IsAvailableAsync();
}
