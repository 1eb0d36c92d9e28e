using Microsoft.Extensions.Logging;
using SharpIpp.Models;
using SharpIpp.Protocol.Models;

namespace DesktopClient.PrintMonitor.MacOS;

/// <summary>
/// Subscribes to CUPS events for all printers; CUPS's rss notifier then PUTs its feed to rss://localhost:port.
/// </summary>
internal class NotificationManager(ILogger logger)
{
    public Task RegisterJobSubscription(int port) =>
        RegisterAsync(port, ["job-created", "job-state-changed", "job-completed"]);

    public Task RegisterPrinterSubscription(int port) =>
        RegisterAsync(port, ["printer-added", "printer-deleted", "printer-modified"]);

    private async Task RegisterAsync(int port, string[] events)
    {
        var serverUri = new UriBuilder(Constants.CupsUri) { Scheme = "ipp", Path = "/" }.Uri;
        List<IppAttribute> subscription =
        [
            new(Tag.Uri, "notify-recipient-uri", $"rss://localhost:{port}"),
            .. events.Select(x => new IppAttribute(Tag.Keyword, "notify-events", x)),
            new(Tag.Integer, "notify-lease-duration", (int)TimeSpan.FromDays(Constants.SubscriptionLifeTime).TotalSeconds)
        ];
        var request = new IppRequestMessage
        {
            IppOperation = IppOperation.CreatePrinterSubscriptions,
            Sections =
            [
                new IppSection
                {
                    Tag = SectionTag.OperationAttributes,
                    Attributes =
                    [
                        new(Tag.Charset, "attributes-charset", "utf-8"),
                        new(Tag.NaturalLanguage, "attributes-natural-language", "en"),
                        new(Tag.Uri, "printer-uri", serverUri.ToString()),
                        new(Tag.NameWithoutLanguage, "requesting-user-name", Constants.RequestingUserName)
                    ]
                },
                new IppSection { Tag = SectionTag.SubscriptionAttributes, Attributes = subscription }
            ]
        };

        using var ippClient = new SharpIpp.SharpIppClient();
        var response = await ippClient.SendAsync(serverUri, request);
        var id = response.Sections.SelectMany(x => x.Attributes).FirstOrDefault(x => x.Name == "notify-subscription-id")?.Value;
        logger.LogInformation("Cups subscription created. | Id={Id} | Port={Port} | Events={Events}", id, port, string.Join(",", events));
    }
}
