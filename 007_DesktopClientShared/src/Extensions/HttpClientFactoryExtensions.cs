/*
 * Registers the named HttpClient configurations with the HTTP client factory; callers pick one by
 * passing the same name string to IHttpClientFactory. Every client gets a User-Agent header built
 * from the app options and the OS. Most get a SocketsHttpHandler whose TLS checks go through the
 * CertificateValidator. Depending on the name, they also get a basic-auth or OAuth2 handler and a
 * Polly retry policy for transient status codes. CertificateValidator, the token managers, the
 * client info providers and HttpClientHandlerWithoutCertVadiation must be registered in the
 * container, since they are resolved whenever the factory builds a handler.
 */
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Handlers;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using System;
using System.Net.Http;
using System.Runtime.InteropServices;

namespace DesktopClient.Shared.Extensions
{
    public static class HttpClientFactoryExtensions
    {
        /// <summary>
        /// In the factory the first added handler is outermost, so each retry policy sits inside
        /// the auth handler and repeats only the send below it. The upload client has no retry
        /// policy, so a long upload is not resent. The no-cert-validation client takes its whole
        /// primary handler from the container. The iwa client has its logging handlers removed.
        /// </summary>
        public static IServiceCollection AddHttpClients(this IServiceCollection services)
        {
            // central server client
            services.AddHttpClient("clients-endpoint-central-server", ConfigureHttpClient)
                .ConfigurePrimaryHttpMessageHandler(ConfigurePrimaryHttpMessageHandler)
                .AddHttpMessageHandler(serviceProvider => new BasicAuthHandler(serviceProvider.GetRequiredService<IOptions<AppOptions>>()))
                .AddPolicyHandler((IServiceProvider serviceProvider, HttpRequestMessage request) => GetRetryPolicy(serviceProvider.GetService<ILogger<Polly.Policy>>()));

            // print server client
            services.AddHttpClient("clients-endpoint-print-server", ConfigureHttpClient)
                .ConfigurePrimaryHttpMessageHandler(ConfigurePrimaryHttpMessageHandler)
                .AddHttpMessageHandler(serviceProvider => new BasicAuthHandler(serviceProvider.GetRequiredService<IOptions<AppOptions>>()))
                .AddPolicyHandler((IServiceProvider serviceProvider, HttpRequestMessage request) => GetRetryPolicy(serviceProvider.GetService<ILogger<Polly.Policy>>()));

            // httpclient without basic auth for no need of authentication
            services.AddHttpClient("no-auth", ConfigureHttpClient)
                .ConfigurePrimaryHttpMessageHandler(ConfigurePrimaryHttpMessageHandler)
                .AddPolicyHandler((IServiceProvider serviceProvider, HttpRequestMessage request) => GetRetryPolicy(serviceProvider.GetService<ILogger<Polly.Policy>>()));

            // oauth2 central
            services.AddHttpClient("oauth2-central", ConfigureHttpClient)
                .ConfigurePrimaryHttpMessageHandler(ConfigurePrimaryHttpMessageHandler)
                .AddHttpMessageHandler(serviceProvider => GetOAuth2MessageHandler<RestClientApiV2Central>(serviceProvider, TokenType.Client))
                .AddPolicyHandler((IServiceProvider serviceProvider, HttpRequestMessage request) => GetRetryPolicy(serviceProvider.GetService<ILogger<Polly.Policy>>()));

            // oauth2 print server
            services.AddHttpClient("oauth2-print-server-client", ConfigureHttpClient)
                .ConfigurePrimaryHttpMessageHandler(ConfigurePrimaryHttpMessageHandler)
                .AddHttpMessageHandler(serviceProvider => GetOAuth2MessageHandler<RestClientApiV3PrintServer>(serviceProvider, TokenType.Client))
                .AddPolicyHandler((IServiceProvider serviceProvider, HttpRequestMessage request) => GetRetryPolicy(serviceProvider.GetService<ILogger<Polly.Policy>>()));

            // oauth2 print server user
            services.AddHttpClient("oauth2-print-server-user", ConfigureHttpClient)
               .ConfigurePrimaryHttpMessageHandler(ConfigurePrimaryHttpMessageHandler)
               .AddHttpMessageHandler(serviceProvider => GetOAuth2MessageHandler<RestClientApiV3PrintServer>(serviceProvider, TokenType.User))
               .AddPolicyHandler((IServiceProvider serviceProvider, HttpRequestMessage request) => GetRetryPolicy(serviceProvider.GetService<ILogger<Polly.Policy>>()));

            // file upload httpclient
            services.AddHttpClient("upload", (IServiceProvider serviceProvider, HttpClient client) => ConfigureHttpClient(serviceProvider, client, TimeSpan.FromMinutes(25)))
               .ConfigurePrimaryHttpMessageHandler(ConfigurePrimaryHttpMessageHandler)
               .AddHttpMessageHandler(serviceProvider => GetOAuth2MessageHandler<RestClientApiV3PrintServer>(serviceProvider, TokenType.User));

            // no cert validation
            services.AddHttpClient("no-cert-validation", ConfigureHttpClientNoCertValidation)
                .ConfigurePrimaryHttpMessageHandler(serviceProvider => serviceProvider.GetRequiredService<HttpClientHandlerWithoutCertVadiation>());

            // iwa
            services.AddHttpClient("iwa", ConfigureHttpClient)
                .RemoveAllLoggers()
                .ConfigurePrimaryHttpMessageHandler(ConfigureIntegratedWindowsAuthenticationHandler);

            return services;
        }

        /// <summary>
        /// Each call builds a new OAuth2Handler from the token manager and client info provider
        /// registered for API type T. The print-server client and user registrations share T and
        /// differ only in tokenType, which selects the Client or User token.
        /// </summary>
        private static OAuth2Handler<T> GetOAuth2MessageHandler<T>(IServiceProvider sp, TokenType tokenType) where T : IAuthApi
        {
            var tokenManager = sp.GetRequiredService<ITokenManager<T>>();
            var clientProvider = sp.GetRequiredService<IClientInfoProvider<T>>();
            return new OAuth2Handler<T>(sp.GetRequiredService<ILogger<OAuth2Handler<T>>>(), tokenManager, clientProvider, tokenType);
        }

        /// <summary>
        /// Primary handler for the iwa client. It sends the process's Windows credentials
        /// (DefaultCredentials) and does not follow redirects, so a redirect response reaches the
        /// caller as is. It uses the same certificate callback as the other clients but sets no
        /// ConnectTimeout.
        /// </summary>
        private static HttpMessageHandler ConfigureIntegratedWindowsAuthenticationHandler(IServiceProvider sp)
        {
            var certificateValidator = sp.GetRequiredService<CertificateValidator>();

            return new SocketsHttpHandler
            {
                SslOptions = new System.Net.Security.SslClientAuthenticationOptions
                {
                    RemoteCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(certificateValidator.CertificateCallback),
                    CertificateRevocationCheckMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck
                },
                Credentials = System.Net.CredentialCache.DefaultCredentials,
                AllowAutoRedirect = false
            };
        }

        /// <summary>
        /// Allows up to 4 retries, so 5 attempts in all, when the status is 408, 502, 503 or 504;
        /// anything else passes through at once. Delays come from decorrelated jitter backoff with
        /// a 1 second median first delay, so they are randomized and grow roughly exponentially
        /// between attempts.
        /// </summary>
        private static IAsyncPolicy<HttpResponseMessage> GetRetryPolicy(ILogger logger)
        {
            return Policy
                .Handle<HttpRequestException>(ex => ex.StatusCode.HasValue && ex.StatusCode.Value.IsTransientErrorCode())
                .OrResult<HttpResponseMessage>(r => r.StatusCode.IsTransientErrorCode())
                .WaitAndRetryAsync(Polly.Contrib.WaitAndRetry.Backoff.DecorrelatedJitterBackoffV2(TimeSpan.FromSeconds(1), 4),
                    onRetry: (outcome, timespan, retryAttempt, context) =>
                    {
                        logger.LogWarning("Server unavailable. Request retry in {Delay} ms. | RetryAttempt={RetryAttempt}", timespan.TotalMilliseconds, retryAttempt);
                    }
                );
        }

        private static string GetUserAgentHeader(IServiceProvider serviceProvider)
        {
            var appOptions = serviceProvider.GetRequiredService<IOptions<AppOptions>>();

            var appInfo = $"{appOptions.Value.AppName.Replace(" ", "-")}/{appOptions.Value.Version.ToString(3)}";

            string osInfo;
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                osInfo = $"Windows NT {Environment.OSVersion.Version.ToString(3)}; ";

                osInfo += RuntimeInformation.OSArchitecture switch
                {
                    Architecture.X86 => "Win32; x86",
                    Architecture.X64 => "Win64; x64",
                    Architecture.Arm => "Arm",
                    Architecture.Arm64 => "Arm64",
                    _ => "Unknown"
                };
            }
            else
            {
                // Every non-Windows OS is reported as Mac. Only X64 is called Intel; every other
                // architecture is reported as arm64. Version dots become underscores, so 13.4.1
                // gives "Mac OS X 13_4_1".
                var architecture = RuntimeInformation.OSArchitecture == Architecture.X64 ? "Intel" : "arm64";
                osInfo = $"Macintosh; {architecture} Mac OS X {Environment.OSVersion.Version.ToString(3).Replace('.', '_')}";
            }

            return $"{appInfo} ({osInfo})";
        }

        private static void ConfigureHttpClient(IServiceProvider serviceProvider, HttpClient httpClient)
            => ConfigureHttpClient(serviceProvider, httpClient, defaultTimeout: null);

        /// <summary>
        /// A null defaultTimeout leaves HttpClient's own default of 100 seconds in place. The
        /// upload client passes 25 minutes and the no-cert-validation client passes 10 seconds.
        /// </summary>
        private static void ConfigureHttpClient(IServiceProvider serviceProvider, HttpClient httpClient, TimeSpan? defaultTimeout)
        {
            if (defaultTimeout.HasValue)
            {
                httpClient.Timeout = defaultTimeout.Value;
            }

            httpClient.DefaultRequestHeaders.Add("User-Agent", GetUserAgentHeader(serviceProvider));
        }

        /// <summary>
        /// Server certificates are checked by CertificateValidator.CertificateCallback with
        /// revocation checking turned off. Opening a connection gives up after 7.5 seconds, which
        /// is separate from the per-request HttpClient.Timeout.
        /// </summary>
        private static SocketsHttpHandler ConfigurePrimaryHttpMessageHandler(IServiceProvider sp)
        {
            var certificateValidator = sp.GetRequiredService<CertificateValidator>();

            return new SocketsHttpHandler
            {
                SslOptions = new System.Net.Security.SslClientAuthenticationOptions
                {
                    RemoteCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(certificateValidator.CertificateCallback),
                    CertificateRevocationCheckMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck
                },
                ConnectTimeout = TimeSpan.FromSeconds(7.5)
            };
        }

        private static void ConfigureHttpClientNoCertValidation(IServiceProvider serviceProvider, HttpClient httpClient)
            => ConfigureHttpClient(serviceProvider, httpClient, defaultTimeout: TimeSpan.FromSeconds(10));
    }
}
