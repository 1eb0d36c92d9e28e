/*
 * Checks whether the central or print server connection failed certificate validation, and asks
 * the user whether to trust the certificate. This prompt happens only when the security mode is
 * AllowUntrusted. An accepted certificate, or the root of its chain in one case, is stored through
 * the certificate store service, and messaging is forced to reconnect. A declined certificate's
 * thumbprint is persisted so that it is not offered again. After any prompt, Check reads the
 * status again and fails if either server still reports UnknownCAError. The attached check action
 * clears the declined list and runs Check again in the background.
 */
using DesktopClient.Agent.Library.Providers.Notification;
using DesktopClient.Ipc.Client.Services;
using DesktopClient.Shared;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;

internal class CertificatesCheck : IConnectionPreCheck
{
  private readonly ILogger<CertificatesCheck> _logger;
  private readonly NotificationProvider _notificationProvider;
  private readonly ITranslationProvider _translationProvider;
  private readonly ICallerProxy<IMessagingService> _messagingService;
  private readonly ICallerProxy<ICertStoreService> _certStoreService;
  private readonly IOptionsMonitor<SecurityOptions> _securityOptions;
  private readonly CertificatesDeniedByUserStorage _deniedCertificatesStorage;
  /// <summary>
  /// Built once in the constructor and attached to every Failed result, so the user can reset the
  /// declined list and retry.
  /// </summary>
  private readonly CheckAction _checkAction;

  public CertificatesCheck(ILogger<CertificatesCheck> logger,
    NotificationProvider notificationProvider,
    ITranslationProvider translationProvider,
    ICallerProxy<IMessagingService> messagingService,
    ICallerProxy<ICertStoreService> certStoreService,
    IOptionsMonitor<SecurityOptions> securityOptions,
    CertificatesDeniedByUserStorage deniedCertificatesStorage)
  {
    _logger = logger;
    _notificationProvider = notificationProvider;
    _translationProvider = translationProvider;
    _messagingService = messagingService;
    _certStoreService = certStoreService;
    _securityOptions = securityOptions;
    // The action title is looked up once here, so the action keeps the text resolved at
    // construction time.
    _checkAction = new CheckAction(_translationProvider.GetTranslation("HealthCheck.UntrustedCertificate.Action.Title"), ResetAndCheck);
    _deniedCertificatesStorage = deniedCertificatesStorage;
  }

  /// <summary>
  /// Clearing the declined thumbprints lets previously rejected certificates be prompted again.
  /// Task.Run starts Check without awaiting, and its result is discarded because
  /// ValidationStateChanged keeps no subscribers.
  /// </summary>
  private void ResetAndCheck()
  {
    _logger.LogInformation(@"Untrusted certificates store has been reset. Revalidating certificates...");
    _deniedCertificatesStorage.Clear();
    Task.Run(Check);
  }

  /// <summary>
  /// Among the shown checks the orders are 1 (IpcClientCheck), 2 (this one), 3
  /// (MessagingClientCheck) and 4 (ConnectionInfoCheck).
  /// </summary>
  public int ExecutionOrder => 2;

  public string Name => "Certificates";

  /// <summary>
  /// The empty accessors drop every subscriber, so this check reports state only when Check is
  /// called.
  /// </summary>
  public event EventHandler<ValidationStateChangedEventArgs> ValidationStateChanged
  {
    add { }
    remove { }
  }

  public bool CallsAPI => false;

  public async Task<ValidationStateInfo> Check()
  {
    try
    {
      // Status is fetched over IPC; any exception from this or later steps falls to the catch
      // below.
      var statusInfo = await _messagingService.CallAsync(m => m.StatusInfo());
      if (_securityOptions.CurrentValue.SecurityMode == SecurityMode.AllowUntrusted &&
          statusInfo.CentralServerInfo?.CertificateValidationFailedInfo != null)
      {
        await ProcessInvalidCertificate(WebSocketClientReference.CentralServer,
          statusInfo.CentralServerInfo.CertificateValidationFailedInfo);
        // Status is read again because storing the certificate and forcing a reconnect may have
        // changed the connection state; if the user declined, the re-read returns the current
        // state unchanged.
        statusInfo = await _messagingService.CallAsync(m => m.StatusInfo());
      }

      if (_securityOptions.CurrentValue.SecurityMode == SecurityMode.AllowUntrusted &&
          statusInfo.PrintServerInfo?.CertificateValidationFailedInfo != null)
      {
        await ProcessInvalidCertificate(WebSocketClientReference.PrintServer, statusInfo.PrintServerInfo.CertificateValidationFailedInfo);
        statusInfo = await _messagingService.CallAsync(m => m.StatusInfo());
      }

      // The print server is tested first, so when both servers report UnknownCAError the print
      // server message is the one returned.
      if (statusInfo.PrintServerInfo.ConnectionState == ConnectionStateInfo.State.UnknownCAError)
      {
        return new ValidationStateInfo
        {
          Error = "Print server certificate is invalid.",
          TranslatedError = _translationProvider.GetTranslation("HealthCheck.UntrustedCertificate"),
          State = ValidationState.Failed,
          CheckAction = _checkAction
        };
      }

      if (statusInfo.CentralServerInfo?.ConnectionState == ConnectionStateInfo.State.UnknownCAError)
      {
        return new ValidationStateInfo
        {
          Error = "Central server certificate is invalid.",
          TranslatedError = _translationProvider.GetTranslation("HealthCheck.UntrustedCertificate"),
          State = ValidationState.Failed,
          CheckAction = _checkAction
        };
      }

      return new ValidationStateInfo { State = ValidationState.Passed };
    }
    catch (Exception e)
    {
      return new ValidationStateInfo
      {
        State = ValidationState.Failed,
        Error = e.Message,
        TranslatedError = _translationProvider.GetTranslation("HealthCheck.UntrustedCertificate"),
        CheckAction = _checkAction
      };
    }
  }

  /// <summary>
  /// Prompts for one server's rejected certificate. Acceptance trusts the certificate and
  /// reconnects; refusal records the thumbprint so later checks skip the prompt.
  /// </summary>
  private async Task ProcessInvalidCertificate(WebSocketClientReference reference, CertificateValidationFailedInfo invalidCertificateInfo)
  {
    // A previously declined thumbprint returns at once: no prompt, nothing stored, no reconnect.
    if (_deniedCertificatesStorage.Value.Contains(invalidCertificateInfo.Certificate.Thumbprint)) return;

    // The lowercased server name and the address authority (host and port) are passed as arguments
    // to the notification text.
    var serverName = _translationProvider.GetTranslation(reference == WebSocketClientReference.PrintServer ? "PrintServer" : "CentralServer").ToLower();
    var serverAddress = invalidCertificateInfo.Address.Authority;
    if (await _notificationProvider.ShowInteractiveNotification(new InteractiveNotification(_translationProvider.GetTranslation("HealthCheck.ConnectionIsNotPrivateTitle"),
          _translationProvider.GetTranslation("HealthCheck.ConnectionIsNotPrivateDetail"),
          _translationProvider.GetTranslation("HealthCheck.AcceptTheRiskAndConnect"),
          _translationProvider.GetTranslation("Button.Cancel.Text"),
          [],
          [serverName, serverAddress],
          60))
        .ConfigureAwait(false))
    {
      var cert2BeSaved = invalidCertificateInfo.Certificate;
      // Equality with the flags value means only a pure chain error takes this branch; combined
      // errors such as a name mismatch plus a chain error store the leaf certificate.
      if (invalidCertificateInfo.SslPolicyErrors == System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
      {
        using var chain = new System.Security.Cryptography.X509Certificates.X509Chain();
        // Skipping revocation keeps revocation statuses out of ChainStatus, so the single-status
        // test below can isolate the untrusted-root case.
        chain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
        // The chain certificates captured from the failed connection let the chain be built up to
        // its root even though they are not in any local store.
        chain.ChainPolicy.ExtraStore.AddRange(invalidCertificateInfo.ChainCertificateElements);
        chain.Build(invalidCertificateInfo.Certificate);
        // Example: if the only status is UntrustedRoot, the last chain element (the root) is
        // stored instead of the leaf. With two statuses, such as expired plus UntrustedRoot, the
        // leaf is kept.
        if (chain.ChainStatus.Length == 1)
        {
          if (chain.ChainStatus.Exists(x => x.Status == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.UntrustedRoot))
          {
            cert2BeSaved = chain.ChainElements.Last().Certificate;
          }
        }
      }

      // Store first, then force a reconnect so the new trust applies. The one-second delay gives
      // the reconnect time before Check reads the status again.
      await _certStoreService.CallAsync(x => x.StoreCertificate(cert2BeSaved));
      await _messagingService.CallAsync(x => x.ForceReconnect());
      await Task.Delay(1000);
    }
    else
    {
      _logger.LogInformation(@"The user declined to trust the certificate. The certificate has been added to the untrusted certificates store. | CertificateThumbprint={Thumbprint}",
        invalidCertificateInfo.Certificate.Thumbprint);
      // The thumbprint is added to the in-memory set and then persisted, so the refusal lasts
      // beyond this process.
      _deniedCertificatesStorage.Value.Add(invalidCertificateInfo.Certificate.Thumbprint);
      _deniedCertificatesStorage.Persist();
    }
  }
}
