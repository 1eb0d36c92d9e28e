/*
 * Turns a space-separated OAuth scope string into Rights flags.
 */
namespace DesktopClient.Shared.Security;

public static class ScopeRightsParser
{
    public static Rights Parse(string scopes)
    {
        var rights = Rights.None;
        foreach (var scope in scopes.Split(" "))
        {
            // Scopes are lowercased before matching, so any case matches; unknown scopes and empty
            // pieces from repeated spaces are ignored.
            switch (scope.ToLower())
            {
                case WellKnownOAuthScope.SettingsManageScope:
                    rights |= Rights.ManageSettings;
                    break;
            }
        }

        return rights;
    }
}
