/*
 * REST client for the central server's version 2 API. It roots endpoint paths at /api/v2/ on the
 * host from the connection info, uses no proxy prefix, and fetches the sites model asynchronously
 * or blocking through a named HttpClient.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.RestApi.Models;

namespace DesktopClient.Shared.RestApi
{
    public class RestClientApiV2Central : BaseRestClientApi
    {
        /// <inheritdoc/>
        protected override String ApiPath => CreateUriPath(_connectionInfoProvider.ConnectionInfo, "/api/v2/");
        /// <inheritdoc/>
        protected override String ProxyPrefix => "";

        public RestClientApiV2Central(IHttpClientFactory httpClientFactory, ICentralServerConnectionInfoProvider connectionInfoProvider) 
            : base(httpClientFactory, connectionInfoProvider, "clients-endpoint-central-server")
        {}

        public Task<SitesModel> GetSitesAsync(CancellationToken ct = default)
        {
            // The factory creates a client by name on each call, so whatever was registered under
            // that name applies. No request body is sent.
            var client = _httpClientFactory.CreateClient("oauth2-central");
            return client.GetAsync<SitesModel>(GetEndpointPath("sites"), null, ct);
        }

        public SitesModel GetSites(CancellationToken ct = default)
        {
            var client = _httpClientFactory.CreateClient("oauth2-central");
            return client.Get<SitesModel>(GetEndpointPath("sites"), null, ct);
        }
    }
}
