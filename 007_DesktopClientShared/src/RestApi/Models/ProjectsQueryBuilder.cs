/*
 * Builds an RQL filter string that matches a project's code, its name or either one, using a
 * contains (~) or starts-with (^) operator.
 */
namespace DesktopClient.Shared.RestApi.Models;

using System;

/// <summary>
/// Class representing the rql queries which created based on the incoming arguments
/// </summary>
internal static class ProjectsQueryBuilder
{
    internal static string BuildQuery(string searchString, SearchMode searchMode, SearchProperty searchProperty)
    {
        // Any mode other than Contains or StartsWith throws ArgumentException, as does an
        // unsupported property below.
        var searchModeStr = searchMode switch
        {
            SearchMode.Contains => "~",
            SearchMode.StartsWith => "^",
            _ => throw new ArgumentException($"value {searchMode} is not supported", nameof(searchMode))
        };

        // Single quotes are doubled so the text stays inside its quoted literal, e.g. it's becomes
        // it''s; a null searchString throws here.
        var escapedSearchString = searchString.Replace("'", "''");

        // For CodeOrName with Contains and the text ab, the result is code=~'ab' or name=~'ab'.
        return searchProperty switch
        {
            SearchProperty.Code => $"code={searchModeStr}'{escapedSearchString}'",
            SearchProperty.Name => $"name={searchModeStr}'{escapedSearchString}'",
            SearchProperty.CodeOrName => $"code={searchModeStr}'{escapedSearchString}' or name={searchModeStr}'{escapedSearchString}'",
            _ => throw new ArgumentException($"value {searchProperty} is not supported", nameof(searchProperty))
        };
    }
}
