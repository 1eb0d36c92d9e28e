/*
 * Formats a user name as user@domain with the domain from IDomainNameProvider, and returns the
 * bare name with a warning when reading the domain throws.
 */
using Microsoft.Extensions.Logging;

namespace DesktopClient.Shared.Providers
{
    public class UpnFormatProvider : IUsernameFormatter
    {
        private readonly ILogger _logger;
        private readonly IDomainNameProvider _domainNameProvider;

        public UpnFormatProvider(ILogger<UpnFormatProvider> logger, IDomainNameProvider domainNameProvider)
        {
            _logger = logger;
            _domainNameProvider = domainNameProvider;
        }

        public string FormatUsername(string username)
        {
            try
            {
                // Any exception from Domain lands in the catch, not only one about a missing
                // domain.
                return username + '@' + _domainNameProvider.Domain;
            }
            catch
            {
                _logger.LogWarning("UPN format enabled, machine is not in a domain!");
            }

            return username;
        }
    }
}
