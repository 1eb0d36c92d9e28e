/*
 * Pairs a flag for deploying printers with a list of printer configurations.
 */
using DesktopClient.Agent.Library.SessionManagment.Repository;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning;

public record GetPrintersResult(
    bool DeployPrinters,
    IEnumerable<PrinterConfigurationInfo> Printers
);
