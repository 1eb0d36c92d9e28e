/*
 * Holds the login methods as a single mutable option property.
 */
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.Jobs
{
    public class JobValidatorOptions
    {
        public LoginMethods LoginMethods { get; set; }
    }
}
