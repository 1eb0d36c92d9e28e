/*
 * Per-job overrides that ApplyOnJobInfo copies onto a JobInfo; a null field leaves the JobInfo's
 * existing value in place.
 */
namespace DesktopClient.Service.JobProcessor.Models;
#pragma warning disable CS1591

public class ReleaseOptions
{
    public enum Version { v1 = 1, v2, current = v2 }
    // Within version 2 of ReleaseOptions
    public int? Copies { get; set; }
    public Color? Color { get; set; }
    public Staple? Stapling { get; set; }
    public Punch? Punching { get; set; }
    public bool? TonerSaving { get; set; }
    public bool? GrayscaleAsBlack { get; set; }
    public Duplex? Duplex { get; set; }
    public Paper? Paper { get; set; }
    

    // Within version 1 of ReleaseOptions
    public List<Range> PageRanges { get; set; } = [];
    
    public void ApplyOnJobInfo(JobInfo jobInfo)
    {
        jobInfo.Copies = Copies ?? jobInfo.Copies;
        // Unlike the other fields, ForceMono is always overwritten: a null or colour setting makes
        // it false, clearing an earlier true.
        jobInfo.ForceMono = Color == Models.Color.Monochrome;
        // Enum values are stored as their underlying integers; a null Stapling leaves
        // jobInfo.Stapling as it was.
        jobInfo.Stapling = (int?)Stapling ?? jobInfo.Stapling;
        jobInfo.Punching = (int?)Punching ?? jobInfo.Punching;
        jobInfo.EcoMode = TonerSaving ?? jobInfo.EcoMode;
        jobInfo.Duplex = (int?)Duplex ?? jobInfo.Duplex;
        jobInfo.Paper = Paper ?? jobInfo.Paper;
    }
}
