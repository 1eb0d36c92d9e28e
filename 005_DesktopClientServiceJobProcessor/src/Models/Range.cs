/*
 * Page span whose bounds are optional; either end may be null.
 */
namespace DesktopClient.Service.JobProcessor.Models;

public class Range
{
    public int? First { get; set; }
    public int? Last { get; set; }
}
