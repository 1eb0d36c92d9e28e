/*
 * Builds a job record from one CUPS RSS notification item. The printer comes from the item's first
 * link, and the job id, document name and state come from the item's title text.
 */
using DesktopClient.Service.JobProcessor.Models;
using System.ServiceModel.Syndication;
using System.Text.RegularExpressions;

namespace DesktopClient.PrintMonitor.MacOS.Ipp;

internal class Job : ILocalPrintMonitoringJob
{
    public uint Id { get; private set; }
    public string PrinterName { get; set; }
    public string UserName { get; set; }
    public string Name { get; set; }
    public long Size { get; set; }
    public Uri PrinterUri;
    public JobState State;
    public JobInfo JobInfo { get; set; }
    /// <summary>
    /// Defaults to the moment the record is built, which is when the notification is parsed.
    /// </summary>
    public DateTime Created { get; set; } = DateTime.Now;

    public static Job Parse(SyndicationItem item)
    {
        var job = new Job
        {
            PrinterUri = item.Links[0].Uri
        };
        job.PrinterName = job.PrinterUri.AbsolutePath.Replace("/printers/", "");
        // The title is expected to look like "<printer>-<digits> (<name>) <state>". For example,
        // "Office-42 (report.pdf) held" gives Id 42, Name "report.pdf" and state "held", which
        // maps to PendingHeld. A title that does not match throws ArgumentException.
        var regex = new Regex($"{job.PrinterName}-([0-9]*) \\(([\\s,\\S]*)\\) ([a-zA-Z]*)$", RegexOptions.None, TimeSpan.FromSeconds(5));
        var match = regex.Match(item.Title.Text);
        if (!match.Success)
        {
            throw new ArgumentException("Job notification parsing failed. | String=" + item.Title.Text);
        }

        job.Id = uint.Parse(match.Groups[1].Value);
        job.Name = match.Groups[2].Value;
        job.State = Utils.ConvertJobStateToEnum(match.Groups[3].Value.ToLower());
        return job;
    }
}
