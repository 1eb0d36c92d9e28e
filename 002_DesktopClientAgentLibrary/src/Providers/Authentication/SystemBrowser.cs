/*
 * Carries out the OIDC client's browser step using the operating system's default browser and a
 * temporary local web server. StartAsync picks a free loopback port, sets RedirectUri from it and
 * starts a Kestrel host that answers GET on the root path. InvokeAsync then opens the start URL
 * and waits on a shared TaskCompletionSource. When the identity provider redirects back, the
 * endpoint writes an HTML page, completes that source with the query string or the error, and the
 * host is stopped. The completion source is set only once, so each instance serves one login.
 */
namespace DesktopClient.Agent.Library.Providers.Authentication;

using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using Duende.IdentityModel.OidcClient.Browser;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using DesktopClient.Shared.Providers;

public class SystemBrowser : IBrowser
{
    private readonly ITranslationProvider _translationProvider;
    private IHost? _host;
    /// <summary>
    /// Assigned in the constructor and picked again in StartAsync. RedirectUri uses the later
    /// value.
    /// </summary>
    public int? Port { get; private set; }
    public string? RedirectUri { get; private set; }

    /// <summary>
    /// Localized confirmation page sent after a successful redirect. The raw string uses doubled
    /// braces for interpolation, so the single braces in the CSS stay literal.
    /// </summary>
    private string SuccessPage => $$"""

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta http-equiv="X-UA-Compatible" content="IE=edge">
    <title>{{_translationProvider.GetTranslation("SystemBrowser.SuccessResponse.Title")}}</title>
    <meta name="viewport" content="width=device-width, initial-scale=1">
    <style> 
        body { font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Helvetica, Arial, sans-serif, 'Apple Color Emoji', 'Segoe UI Emoji', 'Segoe UI Symbol'; display: flex; justify-content: center; align-items: center; height: 100vh; margin: 0; background-color: #f0f2f5; color: #333; }
        .container { text-align: center; padding: 40px; border-radius: 12px; background-color: #ffffff; box-shadow: 0 4px 20px rgba(0, 0, 0, 0.1); }
        .icon { color: #28a745; width: 70px; height: 70px; margin-bottom: 10px; }
        h1 { font-size: 24px; margin-top: 0; margin-bottom: 10px; }
        p { font-size: 16px; color: #666; }
    </style>
</head>
<body>
    <div class="container">
        <svg class="icon" xmlns="http://www.w3.org/2000/svg" fill="none" viewBox="0 0 24 24" stroke="currentColor">
            <path stroke-linecap="round" stroke-linejoin="round" stroke-width="2" d="M9 12l2 2 4-4m6 2a9 9 0 11-18 0 9 9 0 0118 0z" />
        </svg>
        <h1>{{_translationProvider.GetTranslation("SystemBrowser.SuccessResponse.Title")}}</h1>
        <p>{{_translationProvider.GetTranslation("SystemBrowser.SuccessResponse.Detail")}}</p>
    </div>
</body>
</html>
""";

    private string GetErrorPage(string errorDescription) => AuthenticationErrorPage.Create(_translationProvider, errorDescription);
    
    /// <summary>
    /// Completed by the redirect endpoint or by cancellation, whichever comes first. Later TrySet
    /// calls are ignored.
    /// </summary>
    private readonly TaskCompletionSource<BrowserResult> _completionSource = new();

    public SystemBrowser(ITranslationProvider translationProvider)
    {
        Port = GetRandomUnusedPort();
        _translationProvider = translationProvider;
    }

    public async Task StartAsync()
    {
        Port = GetRandomUnusedPort();
        // The IP literal keeps the listener on the loopback interface, and the trailing slash
        // matches the root route mapped below.
        RedirectUri = $"http://127.0.0.1:{Port}/";
        await StartListenerAsync(default);
    }

    private async Task StartListenerAsync(CancellationToken cancellationToken)
    {
        // RedirectUri must already be set when this runs, and StartAsync makes sure of that.
        var builder = WebApplication.CreateBuilder();
        builder.WebHost.UseKestrel()
            .UseUrls(RedirectUri!);
        var app = builder.Build();
        app.MapGet("/", RedirectEndpoint);
        _host = app;

        await _host.StartAsync(cancellationToken);
    }

    private async Task RedirectEndpoint(HttpContext context)
    {
        // No error parameter means success. The whole query string, including its leading '?', is
        // handed to the OIDC client to parse.
        var error = context.Request.Query["error"].FirstOrDefault();
        BrowserResult result;
        string responsePage;

        if (string.IsNullOrEmpty(error))
        {
            result = new()
            {
                ResultType = BrowserResultType.Success,
                Response = context.Request.QueryString.Value,
            };
            responsePage = SuccessPage;
        }
        else
        {
            // Falls back to the error code when no description is sent, so ?error=access_denied
            // shows access_denied on the page.
            var errorDescription = context.Request.Query["error_description"].FirstOrDefault() ?? error;

            result = new()
            {
                ResultType = BrowserResultType.HttpError,
                Error = error,
                ErrorDescription = errorDescription
            };
            responsePage = GetErrorPage(errorDescription);
        }

        context.Response.ContentType = "text/html";
        await context.Response.WriteAsync(responsePage, Encoding.UTF8, context.RequestAborted);
        // The result is completed only after the page is written, so the browser receives its page
        // before InvokeAsync goes on to stop the host.
        _completionSource.TrySetResult(result);
    }

    private static int GetRandomUnusedPort()
    {
        // Binding port 0 lets the operating system choose a free port. The listener is stopped at
        // once so that Kestrel can bind that port later.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static ProcessStartInfo GetProcessStartInfo(string url)
    {
        // Windows opens the URL through the shell, Linux uses xdg-open and macOS uses open. Any
        // other platform throws.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new(url) { UseShellExecute = true };
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return new("xdg-open", url);
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return new("open", url);
        }

        throw new PlatformNotSupportedException("Unsupported operating system.");
    }

    public async Task<BrowserResult> InvokeAsync(
        BrowserOptions options,
        CancellationToken cancellationToken = default)
    {
        // Links the timeout from the options with the caller's token. When either fires,
        // CancelTask cancels the pending result.
        using var timeoutCts = new CancellationTokenSource(options.Timeout);
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

        linkedCts
            .Token
            .Register(CancelTask);

        Process.Start(GetProcessStartInfo(options.StartUrl));

        // Waits for the redirect endpoint or the cancellation registered above. The host is
        // stopped only after a result has arrived.
        var result = await _completionSource.Task.WaitAsync(cancellationToken);
        await TryShutdownHostAsync();

        return result;
    }

    /// <summary>
    /// Stops and disposes the host and ignores any exception, so a shutdown error does not replace
    /// the login result.
    /// </summary>
    private async Task TryShutdownHostAsync()
    {
        try
        {
            await _host!.StopAsync();
            _host.Dispose();
        }
        catch
        {
            // Ignore errors.
        }
    }

    private void CancelTask() => _completionSource.TrySetCanceled();
}
