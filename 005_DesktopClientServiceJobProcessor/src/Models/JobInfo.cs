using Newtonsoft.Json;

namespace DesktopClient.Service.JobProcessor.Models;
#pragma warning disable CS1591

public class JobInfo
{ // Corresponds to job.json located in jobs folder.
    public int Version { get; set; }// 1 - (mandatory) format version identification, type=int

    // Document Format Version Values - affect the processing part
    public bool Pjl { get; set; }   // 2 - contains Printer command language | PDF - false
    public int? Pdl { get; set; }    // 3 - contains Page description language  | PDF - null

    // Document Properties - affect the output of print, maybe not necessary - Manage them as an additional settings
    public Paper? Paper { get; set; } //  4 - (optional) paper size
    public int? MonoCount { get; set; } //  5 - (optional) number of mono pages
    public int? ColorCount { get; set; } //  6 - (optional) number of color pages
    public int? Duplex { get; set; } //  7 - (optional) number of doupleprint 0-no duplex, 1-long edge up, 2- short edge up
    public int? Copies { get; set; }//  8 - (mandatory) number of copies, type=int
    public bool? ForceMono { get; set; }    //  9 - force mono print even color is available, type=bool
    public int? Stapling { get; set; } //  10- (optional) stapling positions, 0-none, 1-top left, 2-left top, 3-left 2 top, 4-top 2 left, 5-left 2 top, 6-top 2 left, type=int
    public int? Punching { get; set; } //  11- (optional) punch holes positions, 0-none, 1-left, 2-top, 3-right, 4-bottom, type=int
    public int? Orientation { get; set; } // 12- (optional) orientation, 0-portrait, 1-landscape, only rotetes document by 90Degree, still portrait orietated, continuous form based report PCLXL does not have a flag for this
    public bool? EcoMode { get; set; }  // 13- (optional) eco mode, type=bool

    /// <summary>
    /// ForceMono null counts as not forced, and a null ColorCount gives false. ForceMono null with
    /// ColorCount 3 gives true.
    /// </summary>
    [JsonIgnore] // Color jobs are jobs that contain at least one color page.
    public bool Color => (ForceMono != true) && ColorCount > 0;

    /// <summary>
    /// Missing counts add as 0, so MonoCount 5 with ColorCount null gives 5.
    /// </summary>
    [JsonIgnore]
    public int PageCounts => (MonoCount ?? 0) + (ColorCount ?? 0);

    /// <summary>
    /// This is false when both counts are null, and also when the counts are known but sum to 0.
    /// </summary>
    [JsonIgnore]
    public bool CountsAvailable => (MonoCount != null || ColorCount != null) ? PageCounts > 0 : false;

    /// <summary>
    /// A null Duplex compares false, so it is treated as simplex, while 1 and 2 are duplex.
    /// </summary>
    [JsonIgnore]
    public bool IsDuplex => Duplex > 0;
}
