/*
 * Tries the registered silent authentication providers one by one and returns the first non-null
 * result.
 */
namespace DesktopClient.Agent.Library.Providers.Authentication;

internal class SilentAuthenticationProviders : ISilentAuthenticationProviders
{
    private readonly IEnumerable<ISilentAuthenticationProvider> _silentAuthenticationProviders;

    public SilentAuthenticationProviders(IEnumerable<ISilentAuthenticationProvider> silentAuthenticationProviders)
    {
        _silentAuthenticationProviders = silentAuthenticationProviders;
    }

    public async Task<AuthenticationResult?> TryToAuthenticateSilently(CancellationToken ct = default)
    {
        // Availability is checked for every provider, in registration order, before any
        // authentication attempt runs. The cancellation token is not passed to these checks.
        var availableProviders = new List<ISilentAuthenticationProvider>();
        foreach (var provider in _silentAuthenticationProviders)
        {
            if (await provider.IsAvailableAsync())
            {
                availableProviders.Add(provider);
            }
        }

        // Lower Priority runs first, so priorities 2 and 1 run as 1 then 2. OrderBy is stable, so
        // equal priorities keep registration order. Returns null when no provider is available or
        // every attempt returns null.
        foreach (var provider in availableProviders.OrderBy(provider => provider.Priority))
        {
            var result = await provider.TryToAuthenticateSilently(ct);
            if (result is not null)
            {
                return result;
            }
        }
        return null;
    }
}
