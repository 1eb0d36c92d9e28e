/*
 * Builds the printer configurations to provision on this machine from the print server's
 * provisioning profile, fetched for the given context and the local hostname. Only queues that are
 * online and have at least one printer are used. Each capture of each printer becomes one
 * PrinterConfigurationInfo, so a printer with two captures yields two entries with the same name.
 * Printer names that appear more than once across those queues, compared without case, get the
 * driver set and queue name appended.
 */
using DesktopClient.Agent.Library.Services.PrinterProvisioning.Providers;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.PrinterProvisioning;
using PrinterDriverCore.Models;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning.Providers;
internal class ProvisioningPrintersProviderV2 : IProvisioningPrintersProvider
{
    private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
    private readonly IHostnameProvider _hostnameProvider;

    public ProvisioningPrintersProviderV2(RestClientApiV3PrintServer restClientApiV3PrintServer, IHostnameProvider hostnameProvider)
    {
        _restClientApiV3PrintServer = restClientApiV3PrintServer;
        _hostnameProvider = hostnameProvider;
    }

    public async Task<GetPrintersResult> GetPrintersAsync(ProvisioningContext context, CancellationToken ct = default)
    {
        var printerConfigurations = new List<PrinterConfigurationInfo>();
        var hostname = _hostnameProvider.Hostname();

        var printerProfile = await _restClientApiV3PrintServer.GetPrinterProvisioningProfile(context, hostname, ct);

        // Build dictionary for duplicate printer name resolution
        var printerNameGroups = printerProfile.Queues
            .Where(queue => queue.IsOnline && queue.Printers.Count > 0)
            .SelectMany(queue => queue.Printers.Select(printer => new { Queue = queue, Printer = printer }))
            .GroupBy(x => x.Printer.Name, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.ToList(), StringComparer.OrdinalIgnoreCase);

        // This uses the same online and non-empty filter as the grouping, so every printer name
        // looked up in printerNameGroups is present in it.
        foreach (var queue in printerProfile.Queues.Where(q => q.IsOnline && q.Printers.Count > 0))
        {
            // Example: printers named "Office" in queues A and B, with driver sets X and Y, become
            // "Office (X - A)" and "Office (Y - B)". A printer named "office" also counts as a
            // duplicate of them, because the comparison ignores case.
            foreach (var printer in queue.Printers)
            {
                // Resolve printer name based on duplication
                var resolvedPrinterName = HasMultiplePrintersWithSameName(printer.Name)
                    ? $"{printer.Name} ({printer.DriverSetName} - {queue.Name})"
                    : printer.Name;

                foreach (var capture in printer.Captures)
                {
                    var driver = new PrinterDriverInfo
                    {
                        Hash = capture.Package.Hash,
                        Model = capture.DriverName,
                        Version = capture.Package.Version,
                        Platform = capture.Package.Platform
                    };

                    var printerConfiguration = new PrinterConfiguration
                    {
                        Hash = capture.Hash,
                        Name = resolvedPrinterName
                    };

                    printerConfigurations.Add(new PrinterConfigurationInfo
                    {
                        PrinterId = queue.Id,
                        PrinterName = resolvedPrinterName,
                        QueueName = queue.Name,
                        PortType = capture.Package.PortType,
                        DriverInfo = driver,
                        PrinterConfiguration = printerConfiguration
                    });
                }
            }
        }

        // The result is always marked successful; an exception from the profile request propagates
        // to the caller instead.
        return new GetPrintersResult(true, printerConfigurations);

        bool HasMultiplePrintersWithSameName(string printerName) =>
            printerNameGroups.TryGetValue(printerName, out var printersWithSameName) && printersWithSameName.Count > 1;
    }
}
