/*
 * Builds OAuth authorization URLs that point at the connected server, and parses the redirect URL
 * the browser comes back with. BuildUrl takes the host and port from the connection info provider.
 * It returns null until that info exists, and otherwise adds a fixed query of response type,
 * client id, theme, redirect URI and scopes. GetUrl and GetIwaUrl differ only in the path they
 * pass in. TryParseUrl accepts only URLs that mention RedirectUri and turns the query into a
 * ParsingResult in the Success, Error or Cancelled state, which the extension methods test.
 */
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace DesktopClient.Agent.Library.Providers.AuthUrl
{
    public class AuthUrlProvider
    {
        private readonly ILogger _logger;
        private readonly IPrintServerConnectionInfoProvider _connectionInfoProvider;
        private readonly AppOptions _appOptions;
        private readonly UserOAuthScopesProvider _oAuthScopeProvider;
        private readonly ThemeProvider _themeProvider;

        private static string RedirectUri => "https://mdc/redirect";

        public AuthUrlProvider(ILogger<AuthUrlProvider> logger, IPrintServerConnectionInfoProvider connectionInfoProvider, IOptions<AppOptions> appOptions, IOptionsSnapshot<GeneralOptions> generalOptions, UserOAuthScopesProvider oAuthScopeProvider, ThemeProvider themeProvider)
        {
            _logger = logger;
            _connectionInfoProvider = connectionInfoProvider;
            _appOptions = appOptions.Value;
            _oAuthScopeProvider = oAuthScopeProvider;
            _themeProvider = themeProvider;
        }

        private string? BuildUrl(string authPath)
        {
            var connectionInfo = _connectionInfoProvider.ConnectionInfo;

            if (connectionInfo is null)
            {
                _logger.LogDebug("OAuth url cannot be created. Connection info is not available yet.");
                return null;
            }

            var queryParameters = new Dictionary<string, string?>
            {
                { "response_type", "code" },
                { "client_id", _appOptions.SoftwareId },
                { "theme", _themeProvider.IsDark ? "dark" : "light" },
                { "redirect_uri", RedirectUri },
                { "scope", _oAuthScopeProvider.GetScopes() },
            };

            var uriBuilder = new UriBuilder
            {
                Scheme = Uri.UriSchemeHttps,
                Host = connectionInfo.Address,
                Port = connectionInfo.Port,
                Path = authPath,
                Query = string.Join("&", queryParameters.Select(kvp => $"{kvp.Key}={Uri.EscapeDataString(kvp.Value!)}")),
            };

            return uriBuilder.ToString();
        }

        public string? GetUrl()
        {
            // The prefix comes from CurrentCulture, not CurrentUICulture, so a "de-DE" culture
            // gives the path "de/auth".
            var createdUrl = BuildUrl($"{CultureInfo.CurrentCulture.TwoLetterISOLanguageName}/auth");
            
            // The URL is logged even when BuildUrl returned null.
            _logger.LogDebug("OAuth url generated. | Url={Url}", createdUrl);
            
            return createdUrl;
        }
        
        public string? GetIwaUrl()
        {
            return BuildUrl($"auth/iwa");
        }

        public bool TryParseIwaUrl(string uriStr, out ParsingResult result)
        {
            result = null;
            
            if (uriStr.StartsWith("/auth?"))
            {
                // don't parse id there was an iwa login attempt
                return false;
            }
            
            // Apart from that prefix check, the result is the same as TryParseUrl.
            return TryParseUrl(uriStr, out result);
        }

        public bool TryParseUrl(string uriStr, out ParsingResult? result)
        {
            var decoded = HttpUtility.UrlDecode(uriStr);
            result = null;

            // The check matches a substring of the whole decoded string, so the redirect URI may
            // appear anywhere in it, including inside a parameter value.
            if (!decoded.Contains(RedirectUri))
            {
                return false;
            }

            // new Uri needs an absolute URI and throws on a relative one. The query is unescaped
            // before it is split, so a decoded '&' or '=' inside a value splits it further. Pairs
            // without '=' are dropped, and for a repeated key only the first one is kept, so
            // "?code=a&code=b" yields code "a".
            var parsed = Uri.UnescapeDataString(new Uri(uriStr).Query)
                         .TrimStart('?')
                         .Split('&')
                         .Select(param => param.Split('='))
                         .Where(kv => kv.Length >= 2)
                         .GroupBy(kv => kv[0])
                         .ToDictionary(g => g.Key, g => g.First()[1]);

            // An error parameter takes priority over a code parameter that is also present.
            if (parsed.TryGetValue("error", out var error))
            {
                var errorDescription = parsed.GetValueOrDefault("error_description");

                // A "cancel" subcode, in any case, is reported as Cancelled with the error details
                // left out.
                if (parsed.TryGetValue("error_subcode", out var errorSubCode)
                    && errorSubCode.Equals("cancel", StringComparison.InvariantCultureIgnoreCase))
                {
                    result = new ParsingResult(Code: null,
                        RedirectUri: RedirectUri,
                        State.Cancelled,
                        Error: null,
                        ErrorDescription: null);
                }
                else
                {
                    result = new ParsingResult(Code: null,
                        RedirectUri: RedirectUri,
                        State.Error,
                        error,
                        errorDescription);
                }

                // This runs for both the cancelled and the error branch, and errorSubCode is null
                // when no subcode was sent.
                _logger.LogDebug(
                    "OAuth2 redirected back with an error. | Error={Error} | ErrorSubCode={ErrorSubCode} | ErrorDescription={ErrorDescription}",
                    error, errorSubCode, errorDescription);
            }
            else if (parsed.TryGetValue("code", out var code))
            {
                result = new ParsingResult(Code: code,
                    RedirectUri: RedirectUri,
                    State.Success,
                    Error: null,
                    ErrorDescription: null);
            }

            // With neither error nor code in the query, result stays null and the method returns
            // false.
            return result is not null;
        }
    }

    public static class ParsingResultExtensions
    {
        public static bool IsSuccess(this ParsingResult result)
        {
            return result.State == State.Success;
        }

        public static bool IsError(this ParsingResult result)
        {
            return result.State == State.Error;
        }

        public static bool IsCancelled(this ParsingResult result)
        {
            return result.State == State.Cancelled;
        }
    }

    public record ParsingResult(string? Code, string RedirectUri, State State, string? Error, string? ErrorDescription);
}
