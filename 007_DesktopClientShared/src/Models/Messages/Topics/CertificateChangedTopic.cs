
namespace DesktopClient.Shared.Models.Messages.Topics;

/// <summary>
/// Subscribes to "settings.certificate.change" with no filters.
/// </summary>
public class CertificateChangedTopic : Subscribe
{
    private static readonly string Topic = "settings.certificate.change";
    public CertificateChangedTopic() : base(Topic)
    {
    }
}
