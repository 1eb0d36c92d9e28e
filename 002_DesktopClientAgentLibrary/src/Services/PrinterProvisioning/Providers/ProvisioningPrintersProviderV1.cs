/*
 * Builds the printer list for provisioning from the logged-in user's queues and the driver store.
 * For each online queue, each driver's configuration name is matched against driver-capture
 * packages, and each capture in a matching package becomes one PrinterConfigurationInfo. Only a
 * missing user session yields a result that asks not to deploy.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.RestApi.Models.PrinterProvisioning;
using PrinterDriverCore.Models;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning.Providers;

internal class ProvisioningPrintersProviderV1 : IProvisioningPrintersProvider
{
    private readonly UserSessionManager _userSessionManager;
    private readonly DriverStoreRepository _driverStoreRepository;

    public ProvisioningPrintersProviderV1(UserSessionManager userSessionManager, DriverStoreRepository driverStoreRepository)
    {
        _userSessionManager = userSessionManager;
        _driverStoreRepository = driverStoreRepository;
    }

    public async Task<GetPrintersResult> GetPrintersAsync(ProvisioningContext context, CancellationToken ct = default)
    {
        var userSession = _userSessionManager.UserSession;

        // Without a session, an empty list and false tell the service to skip deployment.
        if (userSession is null)
        {
            return new(false, []);
        }

        var printerConfigurations = new List<PrinterConfigurationInfo>();

        // Forcing update, queue list should always be initialized due to login process, but you never know
        var queues = await userSession.QueueRepository.ForceUpdateAndGetQueuesAsync();

        // Fetched once and reused for every queue and driver.
        var driversCapturesCollections = await _driverStoreRepository.GetDriversCapturesCollection(ct);

        // Offline queues contribute no printers.
        foreach (var q in queues.Where(q => q.Value.IsOnline))
        {
            foreach (var driver in q.Value.Drivers)
            {
                // Getting drivers
                foreach (var driverPackage in driversCapturesCollections.Where(c => c.Name == driver.Configuration))
                {
                    foreach (var capture in driverPackage.Captures)
                    {
                        // The queue key becomes PrinterId, driver details come from the capture's
                        // package, and the configuration pairs the capture hash with the package
                        // name.
                        printerConfigurations.Add(new PrinterConfigurationInfo
                        {
                            PrinterId = q.Key,
                            PrinterName = driver.PrinterName,
                            QueueName = q.Value.Name,
                            PortType = capture.Package.PortType,
                            DriverInfo = new PrinterDriverInfo
                            {
                                Model = capture.DriverName,
                                Version = capture.Package.Version,
                                Hash = capture.Package.Hash,
                                Platform = capture.Package.Platform
                            },
                            PrinterConfiguration = new PrinterDriverCore.Models.PrinterConfiguration
                            {
                                Hash = capture.Hash,
                                Name = driverPackage.Name
                            }
                        });
                    }
                }
            }
        }

        // An empty list is still returned with true, so unless it equals the last applied list,
        // the service configures an empty set.
        return new(true, printerConfigurations);
    }
};
