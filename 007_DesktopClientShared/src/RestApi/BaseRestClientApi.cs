/*
 * Base for REST clients bound to one server taken from the connection info provider; each call
 * takes a named HttpClient from the factory and sends one request. Client lookup and status use
 * paths built from the subclass's ApiPath. The token request instead goes to an absolute https
 * address built from the current address, port and ProxyPrefix.
 */
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.RestApi.Models.Authentication;
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Shared.RestApi
{
	public abstract class BaseRestClientApi : IAuthApi
	{
		protected readonly IHttpClientFactory _httpClientFactory;
		protected readonly IConnectionInfoProvider _connectionInfoProvider;

		private readonly string _clientsEndpointHttpClient;

		protected abstract string ProxyPrefix { get; }
		protected abstract string ApiPath { get; }

		public string ServerAddress => _connectionInfoProvider.ConnectionInfo.Address;

		/// <summary>
		/// This is plain concatenation with no separator, so with ApiPath "api/v1/" the endpoint
		/// "clients" becomes "api/v1/clients"; ApiPath must carry its own trailing slash.
		/// </summary>
		protected string GetEndpointPath(string endpoint) => ApiPath + endpoint;

		/// <summary>
		/// This is recomputed on each read, so a changed address or port in ConnectionInfo applies
		/// to the next token request.
		/// </summary>
		private string _tokenPath => CreateUriPath(_connectionInfoProvider.ConnectionInfo, ProxyPrefix + "/api/auth/token");

		protected BaseRestClientApi(IHttpClientFactory httpClientFactory, IConnectionInfoProvider connectionInfoProvider, string clientsEndpointHttpClient)
		{
			_httpClientFactory = httpClientFactory;
			_connectionInfoProvider = connectionInfoProvider;
			_clientsEndpointHttpClient = clientsEndpointHttpClient;
		}

		public Task<ClientInfo> GetClients(ClientsRequest clientRequest, CancellationToken ct = default)
		{
			return _httpClientFactory
				.CreateClient(_clientsEndpointHttpClient)
				.PostAsync<ClientInfo>(GetEndpointPath("clients"), clientRequest, ct);
		}

		public Task<OAuth2Token> GetToken(OAuth2Request oauth2Request, CancellationToken ct = default)
		{
			return _httpClientFactory
				.CreateClient("no-auth")
				.PostAsync<OAuth2Token>(_tokenPath, oauth2Request, ct);
		}

		public Task GetStatus(CancellationToken ct = default)
		{
			return _httpClientFactory
				.CreateClient("no-cert-validation")
				.GetAsync(GetEndpointPath("server/status"), (object)null, ct);
		}

		protected static string CreateUriPath(ConnectionInfo connectionInfo, string path)
		{
			return new UriBuilder(scheme: "https", connectionInfo.Address, connectionInfo.Port, path).ToString();
		}
	}
}
