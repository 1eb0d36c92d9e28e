/*
 * Turns each message on the certificate-changed topic into a plain CertificateChanged event.
 * Initialize must run once to register the subscription, and no event fires before that.
 */
using DesktopClient.Shared.Models.Messages.Topics;
using DesktopClient.Shared.Services;

namespace DesktopClient.Service.Messaging.Client;

internal class CertificateChangedWatcher<T> where T : IMessagingSubscriber
{
    private readonly T _messagingClient;

    public event EventHandler CertificateChanged;

    public CertificateChangedWatcher(T messagingClient)
    {
        _messagingClient = messagingClient;
    }

    public void Initialize()
    {
        _messagingClient.Subscribe<object>(new CertificateChangedTopic(),
            OnCertificateChanged);
    }

    /// <summary>
    /// The payload is ignored, so handlers learn only that a change happened.
    /// </summary>
    private void OnCertificateChanged(object? e)
    {
        CertificateChanged?.Invoke(this, EventArgs.Empty);
    }
}
