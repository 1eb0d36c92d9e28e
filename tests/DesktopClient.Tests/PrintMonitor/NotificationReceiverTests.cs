using System.Text;
using DesktopClient.PrintMonitor.MacOS;
using DesktopClient.PrintMonitor.MacOS.Ipp;
using Microsoft.Extensions.Logging.Abstractions;

namespace DesktopClient.Tests.PrintMonitor;

public class NotificationReceiverTests
{
    private static string Feed(params (int Id, string Title)[] items) =>
        $"""
         <?xml version="1.0"?>
         <rss version="2.0"><channel><title>CUPS RSS Feed</title><link>http://localhost/</link><description>CUPS RSS Feed</description>
         {string.Concat(items.Select(x => $"<item><title>{x.Title}</title><description>Job created.</description><link>http://host:631/printers/Office_1</link><guid>{x.Id}</guid></item>"))}
         </channel></rss>
         """;

    /// <summary>
    /// CUPS PUTs the whole feed, newest item first; only items above the last seen id are new.
    /// </summary>
    [Fact]
    public async Task RssFeed_NewItemsParsedToJobs()
    {
        var port = NetworkUtils.NextFreePort(0);
        var receiver = new NotificationReceiver<Job>(NullLogger.Instance, port);
        var batches = new List<List<Job>>();
        var second = new TaskCompletionSource();
        receiver.NotificationReceived += (_, jobs) =>
        {
            batches.Add(jobs);
            if (batches.Count == 2) second.SetResult();
        };
        receiver.Start();
        using var client = new HttpClient();

        await client.PutAsync($"http://localhost:{port}/", new StringContent(Feed((1, "Print Job: Office_1-7 (my report (v2).pdf) pending")), Encoding.UTF8));
        await client.PutAsync($"http://localhost:{port}/", new StringContent(Feed((2, "Print Job: Office_1-7 (my report (v2).pdf) completed"), (1, "Print Job: Office_1-7 (my report (v2).pdf) pending")), Encoding.UTF8));
        await second.Task.WaitAsync(TimeSpan.FromSeconds(10));
        receiver.Stop();

        var first = Assert.Single(batches[0]);
        Assert.Equal((7u, "Office_1", "my report (v2).pdf", JobState.Pending), (first.Id, first.PrinterName, first.Name, first.State));
        Assert.Equal(JobState.Completed, Assert.Single(batches[1]).State);
    }
}
