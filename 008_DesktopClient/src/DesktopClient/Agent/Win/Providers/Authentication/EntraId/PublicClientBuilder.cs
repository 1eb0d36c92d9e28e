/*
 * Builds an MSAL public client application for a given tenant and client id. Library logs go
 * through the injected IIdentityLogger, and interactive sign-in goes through the Windows broker.
 * Whether personal data appears in those logs follows EnablePiiLogging.
 */
using Microsoft.Extensions.Options;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;
using Microsoft.IdentityModel.Abstractions;

namespace DesktopClient.Agent.Win.Providers.Authentication.EntraId;

internal class PublicClientBuilder
{
   private readonly IIdentityLogger _identityLogger;
   private readonly EntraIdOptions _options;

   public PublicClientBuilder(
      IIdentityLogger identityLogger,
      IOptions<EntraIdOptions> options)
   {
      _identityLogger = identityLogger;
      _options = options.Value;
   }

   /// <summary>
   /// Each call builds a new application. The options are read once, when the builder is
   /// constructed.
   /// </summary>
   public IPublicClientApplication Create(
      string tenantId,
      string clientId)
      => PublicClientApplicationBuilder.Create(clientId)
            .WithLogging(_identityLogger, _options.EnablePiiLogging)
            .WithDefaultRedirectUri()
            .WithTenantId(tenantId)
            .WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows))
            .Build();
}
