/*
 * Checks the certificates of the central and print server connections, whose status is read over
 * IPC from the messaging service. In Hybrid security mode, each reported certificate validation
 * failure shows an interactive notification. If the user accepts, the certificate (or its
 * untrusted root) is stored through the cert store service, a reconnect is forced, and after a
 * one-second pause the status is read again. After that, a CertificateInvalid connection state
 * gives an Error with a translated untrusted-certificate message; otherwise the result is Healthy.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.Services.HealthCheck.HealthChecks;

internal class CertificatesHealthCheck : IHealthCheck
{
    private readonly ILogger _logger;
    private readonly NotificationProvider _notificationProvider;
    private readonly ITranslationProvider _translationProvider;
    private readonly ICallerProxy<IMessagingService> _messagingService;
    private readonly ICallerProxy<ICertStoreService> _certStoreService;
    private readonly IOptionsMonitor<SecurityOptions> _securityOptions;

    public string Name => "Certificates";

    /// <summary>
    /// Subscriptions are accepted and then discarded, so this check never pushes changes; its state
    /// is seen only when Check is called.
    /// </summary>
    public event EventHandler<HealthStateChangedEventArgs>? HealthCheckInfoChanged
    {
        add { }
        remove { }
    }

    public CertificatesHealthCheck(
        ILogger<CertificatesHealthCheck> logger,
        NotificationProvider notificationProvider,
        ITranslationProvider translationProvider,
        ICallerProxy<IMessagingService> messagingService,
        ICallerProxy<ICertStoreService> certStoreService,
        IOptionsMonitor<SecurityOptions> securityOptions)
    {
        _logger = logger;
        _notificationProvider = notificationProvider;
        _translationProvider = translationProvider;
        _messagingService = messagingService;
        _certStoreService = certStoreService;
        _securityOptions = securityOptions;
    }

    public async Task<HealthCheckInfo> Check()
    {
        // Status is read again after each prompt because accepting a certificate forces a
        // reconnect, which changes these connection states.
        var info = await _messagingService.CallAsync(x => x.StatusInfo());

        // Prompts happen only in Hybrid mode; in other modes no notification is shown and only the
        // connection states below decide the result.
        if (_securityOptions.CurrentValue.SecurityMode == SecurityMode.Hybrid &&
            info.CentralServerInfo?.CertificateValidationFailedInfo != null)
        {
            await ProcessInvalidCertificate(
                    WebSocketClientReference.Central,
                    info.CentralServerInfo.CertificateValidationFailedInfo);

            info = await _messagingService.CallAsync(x => x.StatusInfo());
        }

        if (_securityOptions.CurrentValue.SecurityMode == SecurityMode.Hybrid &&
            info.PrintServerInfo?.CertificateValidationFailedInfo != null)
        {
            await ProcessInvalidCertificate(
                    WebSocketClientReference.Print,
                    info.PrintServerInfo.CertificateValidationFailedInfo);

            info = await _messagingService.CallAsync(x => x.StatusInfo());
        }

        // The print server is checked before the central server, so when both are invalid only the
        // print server error is logged; both cases return the same translated message.
        if (info.PrintServerInfo.ConnectionState == ConnectionStateInfo.State.CertificateInvalid)
        {
            _logger.LogError("Print server certificate is invalid.");
            return new HealthCheckInfo
            {
                TranslatedError = _translationProvider.GetTranslation("HealthCheck.UntrustedCertificate"),
                HealthCheckState = HealthState.Error
            };
        }

        if (info.CentralServerInfo?.ConnectionState == ConnectionStateInfo.State.CertificateInvalid)
        {
            _logger.LogError("Central server certificate is invalid.");
            return new HealthCheckInfo
            {
                TranslatedError = _translationProvider.GetTranslation("HealthCheck.UntrustedCertificate"),
                HealthCheckState = HealthState.Error
            };
        }

        return new HealthCheckInfo
        {
            HealthCheckState = HealthState.Healthy
        };
    }

    private async Task ProcessInvalidCertificate(
        WebSocketClientReference reference,
        CertificateValidationFailedInfo invalidCertificateInfo)
    {
        // The translated server kind and the authority of the failed address fill the
        // notification's detail arguments.
        var type = _translationProvider.GetTranslation(
            reference == WebSocketClientReference.Print ? "PrintServer" : "CentralServer").ToLower();
        var authority = invalidCertificateInfo.Address.Authority;
        var result = await _notificationProvider.ShowInteractiveNotification(
            new InteractiveNotification(
                _translationProvider.GetTranslation("HealthCheck.ConnectionIsNotPrivateTitle"),
                _translationProvider.GetTranslation("HealthCheck.ConnectionIsNotPrivateDetail"),
                _translationProvider.GetTranslation("HealthCheck.AcceptTheRiskAndConnect"),
                _translationProvider.GetTranslation("Button.Cancel.Text"),
                Array.Empty<string>(),
                new[] { type, authority })).ConfigureAwait(false);

        // Declining leaves the store unchanged and forces no reconnect; Check then goes straight
        // on to read the status again.
        if (result == false)
        {
            return;
        }

        // By default the leaf certificate itself is stored; for chain errors the chain is rebuilt
        // from the certificates the server sent, without a revocation check.
        var cert2BeSaved = invalidCertificateInfo.Certificate;
        if (invalidCertificateInfo.SslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
        {
            using X509Chain chain = new X509Chain();
            chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
            chain.ChainPolicy.ExtraStore.AddRange(invalidCertificateInfo.ChainCertificateElements);
            chain.Build(invalidCertificateInfo.Certificate);
            // The root replaces the leaf only when UntrustedRoot is the single chain status. For
            // example, if the chain is leaf, intermediate, root and its only status is
            // UntrustedRoot, the last element (the root) is stored. If any other status is also
            // present, the leaf is stored instead.
            if (chain.ChainStatus.Length == 1)
            {
                if (chain.ChainStatus.Any(x => x.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
                {
                    cert2BeSaved = chain.ChainElements.Last().Certificate;
                }
            }
        }

        await _certStoreService.CallAsync(x => x.StoreCertificate(cert2BeSaved));

        // The reconnect lets the stored certificate take part in validation; the one-second pause
        // comes before Check reads the status again.
        await _messagingService.CallAsync(x => x.ForceReconnect());
        await Task.Delay(1000);
    }
}
