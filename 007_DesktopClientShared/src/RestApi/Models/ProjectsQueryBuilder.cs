namespace DesktopClient.Shared.RestApi.Models;

using System;

/// <summary>
/// Class representing the rql queries which created based on the incoming arguments
/// </summary>
internal static class ProjectsQueryBuilder
{
    /// <summary>
    /// Builds an RQL filter, e.g. ("ab", StartsWith, CodeOrName) gives code=^'ab' or name=^'ab'.
    /// Unknown enum values throw ArgumentException; a null searchString throws before the property
    /// is checked.
    /// </summary>
    internal static string BuildQuery(string searchString, SearchMode searchMode, SearchProperty searchProperty)
    {
        var searchModeStr = searchMode switch
        {
            SearchMode.Contains => "~",
            SearchMode.StartsWith => "^",
            _ => throw new ArgumentException($"value {searchMode} is not supported", nameof(searchMode))
        };

        // Doubling single quotes keeps the value inside its quoted literal, so O'Neil becomes
        // 'O''Neil'.
        var verifiedSearchString = searchString.Replace("'", "''");

        var query = searchProperty switch
        {
            SearchProperty.Code => $"code={searchModeStr}'{verifiedSearchString}'",
            SearchProperty.Name => $"name={searchModeStr}'{verifiedSearchString}'",
            SearchProperty.CodeOrName => $"code={searchModeStr}'{verifiedSearchString}' or name={searchModeStr}'{verifiedSearchString}'",
            _ => throw new ArgumentException($"value {searchProperty} is not supported", nameof(searchProperty))
        };

        return query;
    }
}
