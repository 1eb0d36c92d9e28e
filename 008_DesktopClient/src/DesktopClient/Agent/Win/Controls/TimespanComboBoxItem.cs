/*
 * Pairs a display header with the TimeSpan it stands for.
 */
namespace DesktopClient.Agent.Win.Controls;

public class TimespanComboBoxItem
{
    public string Header { get; set; }
    public TimeSpan Time { get; set; }
}
