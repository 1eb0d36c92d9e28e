using System.Text;
using DesktopClient.Service.Configuration;
using DesktopClient.Service.Configuration.Serializers;
using DesktopClient.Service.Providers;
using DesktopClient.Service.Providers.ConnectionInfoProviders;
using DesktopClient.Stubs.PrintServer;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Tests.ServiceJobs;

/// <summary>
/// The stand-in's /control routes: its state, and what a test makes the server do.
/// </summary>
public static class StandInControl
{
    /// <summary>
    /// What PlatformService starts first: the server kind, then the print server's address.
    /// </summary>
    public static readonly Type[] Connecting = [typeof(ServerConnectionProvider), typeof(PrintServerConnectionInfoProvider)];

    /// <summary>
    /// ServiceModule's client configuration manager, with the INI serializer (the Windows one, which runs here).
    /// </summary>
    public static IServiceCollection AddClientConfiguration(this IServiceCollection services) => services
        .AddSingleton<ClientConfigurationManager>().AddSingleton<IConfigurationSerializer, WindowsConfigurationSerializer>();

    public static async Task<JObject> StateAsync(this PrintServerHost server) => JObject.Parse(await SendAsync(server, "state", null));

    public static async Task<JToken> ControlAsync(this PrintServerHost server, string path, JObject? body = null) => JToken.Parse(await SendAsync(server, path, body));

    private static async Task<string> SendAsync(PrintServerHost server, string path, JObject? body)
    {
        using var handler = new HttpClientHandler { ServerCertificateCustomValidationCallback = (_, cert, _, _) => cert?.Thumbprint == server.Certificate.Thumbprint };
        using var client = new HttpClient(handler);
        var url = $"{server.BaseAddress}/control/{path}";
        var response = body == null ? await client.GetAsync(url) : await client.PostAsync(url, new StringContent(body.ToString(), Encoding.UTF8, "application/json"));
        return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    }
}
