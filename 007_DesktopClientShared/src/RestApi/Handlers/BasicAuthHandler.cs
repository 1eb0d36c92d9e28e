using System.Net.Http.Headers;
using System.Text;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;

namespace DesktopClient.Shared.RestApi.Handlers;

/// <summary>
/// Authenticates the client registration request with HTTP Basic: the software id as user name
/// and the version as password.
/// </summary>
public class BasicAuthHandler : DelegatingHandler
{
    private readonly IOptions<AppOptions> _appOptions;

    public BasicAuthHandler(IOptions<AppOptions> appOptions)
    {
        _appOptions = appOptions;
    }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var credentials = $"{_appOptions.Value.SoftwareId}:{_appOptions.Value.Version}";
        request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials)));
        return base.SendAsync(request, cancellationToken);
    }
}
