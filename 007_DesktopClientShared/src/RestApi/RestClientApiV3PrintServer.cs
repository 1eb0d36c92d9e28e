using System.Drawing;
using System.Net.Http.Headers;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Jobs;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Accounts;
using DesktopClient.Shared.RestApi.Models.Authentication;
using DesktopClient.Shared.RestApi.Models.Authenticators;
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;
using DesktopClient.Shared.RestApi.Models.DriverStore;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Shared.RestApi.Models.Payments;
using PrinterProvisioningProfile = DesktopClient.Shared.RestApi.Models.PrinterProvisioning.PrinterProvisioningProfile;
using ProvisioningContext = DesktopClient.Shared.RestApi.Models.PrinterProvisioning.ProvisioningContext;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using Statistics = DesktopClient.Shared.RestApi.Models.StatisticsModels.Statistics;
using DesktopClient.Shared.RestApi.Models.Users;
using Sellerex.Algorithm;

namespace DesktopClient.Shared.RestApi
{
    /// <summary>
    /// REST client for the print server under /api/v3/. Calls made for the logged-in user of the
    /// agent (his jobs, projects, driver uploads) carry the user token; all others carry the
    /// client token.
    /// </summary>
    public class RestClientApiV3PrintServer : BaseRestClientApi
    {
        private const string ClientHttpClient = "oauth2-print-server-client";
        private const string UserHttpClient = "oauth2-print-server-user";

        /// <inheritdoc/>
        protected override String ApiPath => CreateUriPath(_connectionInfoProvider.ConnectionInfo, ProxyPrefix + "/api/v3/");
        /// <inheritdoc/>
        protected override String ProxyPrefix => "";

        public RestClientApiV3PrintServer(IHttpClientFactory httpClientFactory, IPrintServerConnectionInfoProvider connectionInfoProvider)
            : base(httpClientFactory, connectionInfoProvider, "clients-endpoint-print-server")
        {}

        private HttpClient Client => _httpClientFactory.CreateClient(ClientHttpClient);
        private HttpClient UserClient => _httpClientFactory.CreateClient(UserHttpClient);

        // users

        /// <summary>
        /// The user a freshly issued token belongs to; the token is not stored yet.
        /// </summary>
        public Task<User> GetUser(OAuth2Token token, CancellationToken ct)
        {
            var request = new HttpRequestMessage(HttpMethod.Get, GetEndpointPath("users/current"));
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token.AccessToken);
            return _httpClientFactory.CreateClient("no-auth").SendAsync<User>(request, ct);
        }

        public Task<User?> GetLoggedUser(CancellationToken ct = default)
        {
            return UserClient.GetAsync<User?>(GetEndpointPath("users/current"), null, ct);
        }

        public Task<User> GetUser(string username, CancellationToken ct)
        {
            return Client.GetAsync<User>(GetEndpointPath($"users/find?username={Uri.EscapeDataString(username)}"), null, ct);
        }

        public Task<UserPin> GeneratePin(int userId, CancellationToken ct)
        {
            return Client.PostAsync<UserPin>(GetEndpointPath($"users/{userId}/pins"), new UserPinRequest { DeleteOld = true }, ct);
        }

        public Task<PriceList> GetPriceList(int userId, int? printerId = null, CancellationToken ct = default)
        {
            var query = printerId.HasValue ? $"?userId={userId}&printerId={printerId}" : $"?userId={userId}";
            return Client.GetAsync<PriceList>(GetEndpointPath("priceList" + query), null, ct);
        }

        // accounts and payments

        public Task<UserAccounts> GetUserAccounts(int userId, CancellationToken ct)
        {
            return Client.GetAsync<UserAccounts>(GetEndpointPath($"users/{userId}/accounts"), null, ct);
        }

        public Task<QuotaInfo> GetQuotaInfo(int userId, CancellationToken ct)
        {
            return Client.GetAsync<QuotaInfo>(GetEndpointPath($"users/{userId}/accounts/quota/balance"), null, ct);
        }

        public Task<T> StartPaymentSession<T>(PaymentSession session, CancellationToken ct)
        {
            return Client.PostAsync<T>(GetEndpointPath($"accounts/{Uri.EscapeDataString(session.Reference)}/sessions"), session, ct);
        }

        public Task<ResponseWithCreatedId> CreatePayment(PaymentSession session, Payment payment, CancellationToken ct)
        {
            return Client.PostAsync<ResponseWithCreatedId>(GetEndpointPath($"{SessionPath(session)}/payments"), payment, ct);
        }

        public Task CommitPayment(PaymentSession session, Payment payment, CancellationToken ct)
        {
            return Client.PostAsync(GetEndpointPath($"{SessionPath(session)}/payments/{payment.Id}/commit"), (object?)null, ct);
        }

        private static string SessionPath(PaymentSession session) => $"accounts/{Uri.EscapeDataString(session.Reference)}/sessions/{session.Id}";

        // jobs

        public Task<JobsCollection> GetJobs(CancellationToken ct = default)
        {
            return UserClient.GetAsync<JobsCollection>(GetEndpointPath("jobs/paused"), null, ct);
        }

        /// <summary>
        /// Null when the jobs were released; otherwise the questions their scripts ask.
        /// </summary>
        public Task<JobScriptInteractionCollection?> PrintJobs(int[] jobIds, int? projectId, string? accountReference, CancellationToken ct = default)
        {
            return UserClient.PostAsync<JobScriptInteractionCollection?>(GetEndpointPath("jobs/process"),
                new { Jobs = jobIds, ProjectId = projectId, Account = accountReference }, ct, isReturnValueNullable: true);
        }

        public Task<JobScriptInteractionCollection?> AnswerQuestions(int jobId, Answers answers, CancellationToken ct = default)
        {
            return UserClient.PostAsync<JobScriptInteractionCollection?>(GetEndpointPath($"jobs/{jobId}/script"), answers, ct, isReturnValueNullable: true);
        }

        public Task DeleteJobs(IEnumerable<int> jobIds, CancellationToken ct = default)
        {
            return Client.PostAsync(GetEndpointPath("jobs/delete"), new { Jobs = jobIds }, ct);
        }

        public Task DeleteJob(int jobId, CancellationToken ct)
        {
            return Client.DeleteAsync(GetEndpointPath($"jobs/{jobId}"), null, ct);
        }

        /// <summary>
        /// Registers a job spooled on this computer; the print server fetches its data later.
        /// </summary>
        public Task<ResponseWithCreatedId> CreateJob(SpoolJob job, CancellationToken ct)
        {
            return Client.PostAsync<ResponseWithCreatedId>(GetEndpointPath("jobs/client"), job, ct);
        }

        public Task<CreateLocalJobResponse> CreateLocalJob(LocalJob job, CancellationToken ct)
        {
            return Client.PostAsync<CreateLocalJobResponse>(GetEndpointPath("jobs/local"), job, ct);
        }

        // projects, queues, printers

        public Task<ProjectCollection> GetProjectsCollection(int? top = null, int? maxPageSize = null, CancellationToken ct = default)
        {
            return GetProjectsCollection(null, top, maxPageSize, ct);
        }

        /// <summary>
        /// Projects whose code or name matches the text (an RQL filter).
        /// </summary>
        public Task<ProjectCollection> GetProjectsCollection(string searchText, SearchMode searchMode, SearchProperty searchProperty, int? top = null, CancellationToken ct = default)
        {
            return GetProjectsCollection(ProjectsQueryBuilder.BuildQuery(searchText, searchMode, searchProperty), top, null, ct);
        }

        private Task<ProjectCollection> GetProjectsCollection(string? filter, int? top, int? maxPageSize, CancellationToken ct)
        {
            var query = new List<string>();
            if (top.HasValue) query.Add($"top={top}");
            if (maxPageSize.HasValue) query.Add($"maxPageSize={maxPageSize}");
            if (filter != null) query.Add($"filter={Uri.EscapeDataString(filter)}");
            var path = query.Count == 0 ? "projects" : "projects?" + string.Join('&', query);
            return UserClient.GetAsync<ProjectCollection>(GetEndpointPath(path), null, ct);
        }

        public Task SetFavoriteProject(int projectId, bool favorite, CancellationToken ct = default)
        {
            return UserClient.PutAsync(GetEndpointPath($"projects/{projectId}/favorite"), HttpClientExtensions.ToJsonContent(new { Favorite = favorite }), ct);
        }

        public Task<QueueCollection> GetQueues(CancellationToken ct)
        {
            return Client.GetAsync<QueueCollection>(GetEndpointPath("queues"), null, ct);
        }

        public Task<PrinterCollection> GetLocalPrinters(string printerName, CancellationToken ct)
        {
            return Client.GetAsync<PrinterCollection>(GetEndpointPath($"printers?name={Uri.EscapeDataString(printerName)}"), null, ct);
        }

        public Task<Printer> CreatePrinter(PrinterCreate printer, CancellationToken ct)
        {
            return Client.PostAsync<Printer>(GetEndpointPath("printers"), printer, ct);
        }

        // printer provisioning and driver store

        /// <summary>
        /// The user's profile goes with the user token, the machine's with the client token.
        /// </summary>
        public Task<PrinterProvisioningProfile> GetPrinterProvisioningProfile(ProvisioningContext context, string hostname, CancellationToken ct)
        {
            var client = context == ProvisioningContext.User ? UserClient : Client;
            return client.GetAsync<PrinterProvisioningProfile>(
                GetEndpointPath($"mdc/printer-provisioning?context={context}&hostname={Uri.EscapeDataString(hostname)}"), null, ct);
        }

        public Task<IEnumerable<DriversCapturesCollection>> GetDriversList(CancellationToken ct)
        {
            return UserClient.GetAsync<IEnumerable<DriversCapturesCollection>>(GetEndpointPath("mdc/driverStore"), null, ct);
        }

        public Task UploadDriver(Package package, Stream content, CancellationToken ct = default)
        {
            return Upload("mdc/driverStore/packages", package, content, ct);
        }

        public Task UploadPrinterConfiguration(Capture capture, Stream content, CancellationToken ct = default)
        {
            return Upload("mdc/driverStore/configurations", capture, content, ct);
        }

        private Task Upload(string endpoint, object metadata, Stream content, CancellationToken ct)
        {
            var multipart = new MultipartFormDataContent
            {
                { HttpClientExtensions.ToJsonContent(metadata), "metadata" },
                { new StreamContent(content), "file", "file" }
            };
            return _httpClientFactory.CreateClient("upload").PostAsync(GetEndpointPath(endpoint), multipart, ct);
        }

        public async Task DownloadFileFromDriverStore(HashValue hash, FileStream saveTo)
        {
            await using var stream = await Client.GetStreamAsync(GetEndpointPath($"mdc/driverStore/files/{Uri.EscapeDataString(hash.ToString())}"), CancellationToken.None);
            await stream.CopyToAsync(saveTo);
        }

        /// <summary>
        /// Downloads the logo, asking the server for one no larger than maxSize.
        /// </summary>
        public async Task DownloadLogo(string url, Stream destination, Size maxSize)
        {
            var separator = url.Contains('?') ? '&' : '?';
            await using var stream = await _httpClientFactory.CreateClient("no-auth")
                .GetStreamAsync($"{url}{separator}maxWidth={maxSize.Width}&maxHeight={maxSize.Height}", CancellationToken.None);
            await stream.CopyToAsync(destination);
        }

        // configuration, statistics, authenticators

        public Task<ServerConfig> GetServerConfig()
        {
            return Client.GetAsync<ServerConfig>(GetEndpointPath("mdc/config"), null, CancellationToken.None);
        }

        public Task<ClientConfiguration> GetClientConfiguration(string hostname, CancellationToken ct)
        {
            return Client.GetAsync<ClientConfiguration>(GetEndpointPath($"mdc/clients/{Uri.EscapeDataString(hostname)}/configuration"), null, ct);
        }

        public Task ReportStatistics(Statistics statistics, CancellationToken ct)
        {
            return Client.PostAsync(GetEndpointPath("mdc/statistics"), statistics, ct);
        }

        public Task<AuthenticatorsCollections> GetAuthenticators()
        {
            return Client.GetAsync<AuthenticatorsCollections>(GetEndpointPath("authenticators"), null, CancellationToken.None);
        }
    }
}
