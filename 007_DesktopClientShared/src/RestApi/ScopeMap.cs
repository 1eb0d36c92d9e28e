using System.Net.Http;
using DesktopClient.Shared.Security.OAuth2;
using Sellerex.Extensions;

// ReSharper disable StringLiteralTypo

namespace DesktopClient.Shared.RestApi;

/// <summary>
/// Finds the OAuth2 scopes a call needs from its token type, HTTP method and path template.
/// </summary>
internal static class ScopeMap
{
    private const string UsersScope = "users";
    private const string CreditScope = "credit";
    private const string JobsScope = "jobs";
    private const string PrintServicesScope = "print.services";
    private const string PrintersScope = "printers";
    private const string SettingsDriversManageScope = "settings.drivers.manage";
    private const string PrintersProvisioningReadScope = "printers.provisioning.read";

    /// <summary>
    /// Must stay declared above PreprocessedPatterns, because static fields are initialized in
    /// textual order. Indexer-style entries overwrite a duplicate key without throwing, so a
    /// repeated key keeps only its last scopes.
    /// </summary>
    private static readonly Dictionary<(TokenType TokenType, HttpMethod HttpMethod, string PathTemplate), string[]> s_endpointScopes = new()
    {
        // User scope endpoints
        [(TokenType.Client, HttpMethod.Get, "/api/v3/users/find")] = [UsersScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/users/{id}/pins")] = [UsersScope],

        // Account "credit" scope endpoints
        [(TokenType.Client, HttpMethod.Get, "/api/v3/users/{userId}/accounts")] = [CreditScope],
        [(TokenType.Client, HttpMethod.Get, "/api/v3/users/{userId}/accounts/quota/balance")] = [CreditScope],

        // Job "print.services" scope endpoints
        [(TokenType.Client, HttpMethod.Post, "/api/v3/jobs/client")] = [PrintServicesScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/jobs/local")] = [PrintServicesScope],

        // Job "jobs" scope endpoints
        [(TokenType.Client, HttpMethod.Delete, "/api/v3/jobs/{jobId}")] = [JobsScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/jobs/delete")] = [JobsScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/jobs/process")] = [JobsScope],
        [(TokenType.Client, HttpMethod.Get, "/api/v3/jobs/paused")] = [JobsScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/jobs/{jobId}/script")] = [JobsScope],

        // Session "credit" scope endpoints
        [(TokenType.Client, HttpMethod.Post, "/api/v3/accounts/{ref}/sessions")] = [CreditScope],
        [(TokenType.Client, HttpMethod.Delete, "/api/v3/accounts/{ref}/sessions/{id}")] = [CreditScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/accounts/{ref}/sessions/{id}/payments")] = [CreditScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/accounts/{ref}/sessions/{id}/payments/{pid}/commit")] = [CreditScope],

        // Printers scope endpoints
        [(TokenType.Client, HttpMethod.Post, "/api/v3/printers")] = [PrintersScope],
        [(TokenType.Client, HttpMethod.Get, "/api/v3/printers")] = [PrintersScope],

        [(TokenType.Client, HttpMethod.Get, "/api/v3/priceList")] = [PrintersScope],

        [(TokenType.Client, HttpMethod.Get, "/api/v3/queues")] = ["queues"],
        [(TokenType.Client, HttpMethod.Get, "/api/v3/authenticators")] = ["authenticators"],

        // Drivers.
        [(TokenType.Client, HttpMethod.Post, "/api/v3/mdc/driverStore/packages")] = [SettingsDriversManageScope],
        [(TokenType.Client, HttpMethod.Post, "/api/v3/mdc/driverStore/configurations")] = [SettingsDriversManageScope],

        // Printer Provisioning
        [(TokenType.Client, HttpMethod.Get, "/api/v3/mdc/printer-provisioning")] = [PrintersProvisioningReadScope],
        [(TokenType.User, HttpMethod.Get, "/api/v3/mdc/printer-provisioning")] = [PrintersProvisioningReadScope],
    };

    /// <summary>
    /// Built once from s_endpointScopes. Templates are lowercased too, so {userId} becomes
    /// {userid}, which still counts as a wildcard.
    /// </summary>
    private static readonly List<PreprocessedPattern> PreprocessedPatterns =
        [.. s_endpointScopes.Select(entry => new PreprocessedPattern(
            entry.Key.TokenType,
            entry.Key.HttpMethod,
            NormalizePath(entry.Key.PathTemplate).Split('/', StringSplitOptions.RemoveEmptyEntries),
            entry.Value))];

    private sealed record PreprocessedPattern(TokenType TokenType, HttpMethod HttpMethod, string[] Segments, string[] Scopes);

    /// <summary>
    /// Gets the scopes for a given token type, HTTP method, and relative endpoint path.
    /// </summary>
    public static IEnumerable<string>? GetScopesForEndpoint(TokenType tokenType, HttpMethod method, string endpointPath)
    {
        if (string.IsNullOrWhiteSpace(endpointPath))
        {
            return null;
        }

        // The prefix is stripped from the raw caller path, before trimming and lowercasing.
        // Pattern paths are never stripped, so the /api/v3/mdc entries are matched as written.
        var normalizedPath = NormalizePath(endpointPath.StripPrefix("/mdc"));
        // Empty pieces are dropped, so a leading, doubled or trailing slash does not matter. For
        // example, "/api/v3/users/42/pins" gives api, v3, users, 42, pins, and 42 fills {id}. A
        // query string would stay attached to the last segment.
        string[] actualSegments = normalizedPath.Split('/', StringSplitOptions.RemoveEmptyEntries);

        var matchingPatterns = PreprocessedPatterns
            .Where(pattern =>
                pattern.TokenType == tokenType &&
                pattern.HttpMethod == method &&
                IsPathMatch(actualSegments, pattern.Segments));

        // Null is returned when nothing matches, the same as for a blank path. If several patterns
        // match, the one that enumerates first wins, so patterns sharing a token type and method
        // should not overlap.
        return matchingPatterns
            .Select(pattern => pattern.Scopes)
            .FirstOrDefault();
    }

    /// <summary>
    /// Normalizes the given URL path by trimming whitespace, converting it to lowercase,
    /// and removing any trailing slashes.
    /// </summary>
    /// <param name="path">The URL path to normalize.</param>
    /// <returns>A normalized version of the input path.</returns>
    private static string NormalizePath(string path)
    {
        return path.Trim().ToLowerInvariant().TrimEnd('/');
    }

    /// <summary>
    /// Determines whether the actual URL path segments match the segments of a pattern.
    /// </summary>
    /// <param name="actualSegments">The actual path segments to compare (e.g., from a normalized URL).</param>
    /// <param name="patternSegments">The pattern segments to match against (wildcards allowed).</param>
    /// <returns>
    /// True if the actual path matches the pattern, where segments can include wildcard markers.
    /// </returns>
    private static bool IsPathMatch(string[] actualSegments, string[] patternSegments)
    {
        // Counts must agree, so a placeholder stands for exactly one segment, never none or
        // several.
        if (actualSegments.Length != patternSegments.Length)
        {
            return false;
        }

        for (var i = 0; i < actualSegments.Length; i++)
        {
            if (!IsWildcardSegment(patternSegments[i]) &&
                !string.Equals(actualSegments[i], patternSegments[i], StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Indicates whether a path segment is a wildcard parameter segment (e.g., {userId}).
    /// </summary>
    private static bool IsWildcardSegment(string segment) =>
        segment.StartsWith('{') && segment.EndsWith('}');
}
