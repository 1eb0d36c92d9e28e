/*
 * Runs a local HTTP listener that receives RSS notification feeds posted by CUPS and turns each
 * new feed item into a T. It does this by calling T's public static Parse(SyndicationItem) through
 * reflection. Each request body is buffered, the items newer than the last seen id are parsed, the
 * listener replies 200, and then NotificationReceived is raised with the batch. Start runs this
 * loop on a background task, and Stop closes the listener and sets the flag that ends the loop.
 */
using Microsoft.Extensions.Logging;
using System.Net;
using System.Reflection;
using System.Runtime.Versioning;
using System.ServiceModel.Syndication;
using System.Xml;

namespace DesktopClient.PrintMonitor.MacOS.Ipp;

[SupportedOSPlatform("macos")]
internal class NotificationReceiver<T>
{
    private readonly MethodInfo _parseMethod;
    private readonly ILogger _logger;
    private readonly HttpListener _server;
    private readonly int _port;
    private bool _stopped;
    /// <summary>
    /// Holds the id of the first item in the last feed that had items. For example, with a last id
    /// of 5 and a feed holding 7, 6 and 5, only items 7 and 6 are parsed, and the last id becomes
    /// 7.
    /// </summary>
    private int _lastRssId;
    public event EventHandler<List<T>> NotificationReceived;

    public NotificationReceiver(ILogger logger, int port)
    {
        _logger = logger;
        _server = new HttpListener();
        _server.Prefixes.Add($"http://localhost:{port}/");
        _port = port;
        // T must expose a public static Parse method that takes a SyndicationItem. Without one
        // this is null, and every later invoke fails inside the loop's catch and is logged as a
        // warning.
        _parseMethod = typeof(T).GetMethod("Parse");
    }

    public void Start()
    {
        _logger.LogDebug("Starting Http listener for receiving cups notifications...");
        _server.Start();
        _logger.LogDebug("Http listener started. | Port={Port}", _port);
        // The loop is not awaited, so Start returns as soon as the listener is open.
        Task.Run(async () => { await NotificationsLoopAsync(); });
    }

    private async Task NotificationsLoopAsync()
    {
        while (!_stopped)
        {
            try
            {
                var context = await _server.GetContextAsync();
                var request = context.Request;
                using var bodyStream = GetBodyStream(request);

                // An empty request body is acknowledged without being parsed and leaves the last
                // seen id unchanged.
                if (!request.HasEntityBody || bodyStream.Length == 0)
                {
                    SendOkResponse(context.Response);
                    continue;
                }

                var feed = SyndicationFeed.Load(XmlReader.Create(bodyStream));
                List<T> notifications = feed.Items
                    .Where(x => int.Parse(x.Id) > _lastRssId)
                    .Select(x => (T)_parseMethod.Invoke(null, [x]))
                    .ToList();

                if (feed.Items.Any())
                {
                    _lastRssId = int.Parse(feed.Items.First().Id);
                }

                // The reply goes out before the event handlers run, so slow handlers do not hold
                // up CUPS.
                SendOkResponse(context.Response);
                if (notifications.Any())
                {
                    _logger.LogInformation("Cups notifications received. | Type={Type} | Count={Count}", typeof(T).Name, notifications.Count);
                    NotificationReceived?.Invoke(this, notifications);
                }
            }
            catch (Exception e)
            {
                _logger.LogWarning(e, "Error while processing cups notification. | Type={Type}", typeof(T).Name);
            }
        }

        _logger.LogInformation("Http listener stopped | Type={Type} | Port={Port}", typeof(T).Name, _port);
    }

    private void SendOkResponse(HttpListenerResponse response)
    {
        response.StatusCode = 200;
        response.ContentType = "text/plain";
        response.OutputStream.Write([], 0, 0);
        response.OutputStream.Close();
    }

    /// <summary>
    /// Copies the whole request body into memory so that its length can be checked. The stream is
    /// rewound so the XML reader starts at the beginning.
    /// </summary>
    private MemoryStream GetBodyStream(HttpListenerRequest request)
    {
        // Do not dispose memory stream, will be disposed in the calling function
        var buffer = new byte[1024];
        var memoryStream = new MemoryStream();

        int read;
        while ((read = request.InputStream.Read(buffer, 0, buffer.Length)) > 0)
        {
            memoryStream.Write(buffer, 0, read);
        }

        memoryStream.Seek(0, SeekOrigin.Begin);
        return memoryStream;
    }

    /// <summary>
    /// Stopping the listener makes the pending wait for a request fail. That failure is logged, and
    /// the loop then exits once it sees the flag.
    /// </summary>
    public void Stop()
    {
        _server.Stop();
        _stopped = true;
    }
}
