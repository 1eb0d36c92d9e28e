/*
 * Reports the Active Directory domain this Windows computer is joined to, as the domain object's
 * string form.
 */
using System.Runtime.Versioning;

namespace DesktopClient.Shared.Providers;

[SupportedOSPlatform("windows")]
public class DomainNameProvider : IDomainNameProvider
{
    public string Domain
    {
        get
        {
            return System.DirectoryServices.ActiveDirectory.Domain.GetComputerDomain().ToString();
        }
    }
}
