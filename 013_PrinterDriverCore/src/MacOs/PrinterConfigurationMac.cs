/*
 * A printer configuration on macOS that also carries the presets chosen for the printer.
 */
namespace PrinterDriverCore.MacOs
{
    public class PrinterConfigurationMac : Models.PrinterConfiguration
    {
        public IEnumerable<Preset> Presets { get; set; }
    }
}
