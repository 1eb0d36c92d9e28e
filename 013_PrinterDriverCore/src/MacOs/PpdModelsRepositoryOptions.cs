/*
 * Holds the list of PPD folders the repository watches and loads, with the folder, a required path
 * fragment and a file pattern for each.
 */
using Microsoft.Extensions.Options;

namespace PrinterDriverCore.MacOs
{
    internal class PpdModelsRepositoryOptions
    {
        public PpdModelsRepositoryOptions()
        {
        }

        /// <summary>
        /// Watches the system PPD folder with no path filter, and the Drivers folder under
        /// DriverStorageFolder, where only paths containing "Ppds" count; both match every file
        /// name.
        /// </summary>
        public PpdModelsRepositoryOptions(IOptions<PrinterDriverCoreOptions> printerDriverCoreOptions)
        {
            PpdWatchParams = new[]
            {
                new PpdWatchParams("/Library/Printers/PPDs/Contents/Resources/", null, "*"),
                new PpdWatchParams(Path.Combine(printerDriverCoreOptions.Value.DriverStorageFolder, "Drivers"), "Ppds",
                    "*")
            };
        }

        public PpdWatchParams[] PpdWatchParams { get; init; }
    }
}
