/*
 * Defines OAuth scope strings and picks user scopes based on the server version.
 */
using System;

namespace DesktopClient.Shared.Security;

public static class WellKnownOAuthScope
{
    /// <summary>
    /// Versions up to and including 10.2.16 get the base scope, and later ones also request
    /// printers.provisioning.read; for example, 10.2.17 yields the base scope followed by that
    /// scope.
    /// </summary>
    private static readonly Version ServerPatch16 = new(10, 2, 16);
    private const string UserScope = "jobs queues jobs.process credit users settings.drivers.manage";
    private const string UserScopeIncludingOfflineAccess = "jobs queues jobs.process credit users settings.drivers.manage offline.access";
    
    public const string ClientScope = "print.services jobs.process users printers jobs queues credit offline.access settings.drivers.manage statistics authenticators printers.provisioning.read";
    public const string SettingsManageScope = "settings.drivers.manage";
    public const string CentralScope = "";
    private const string PrinterProvisioningScope = "printers.provisioning.read";

    /// <summary>
    /// Same version rule as UserScopes, but it starts from the set that also asks for
    /// offline.access.
    /// </summary>
    public static string UserScopesIncludingOfflineAccess(Version serverVersion)
    {
        return serverVersion <= ServerPatch16
            ? UserScopeIncludingOfflineAccess
            : $"{UserScopeIncludingOfflineAccess} {PrinterProvisioningScope}";
    }
    public static string UserScopes(Version serverVersion)
    {
        return serverVersion <= ServerPatch16
            ? UserScope
            : $"{UserScope} {PrinterProvisioningScope}";
    }
}
