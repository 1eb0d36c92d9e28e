/*
 * Builds the two provider variants from shared dependencies. CreateV1 pairs the user session
 * manager with the driver store repository, and CreateV2 pairs the V3 print-server REST client
 * with the hostname provider. Each call returns a new instance.
 */
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.RestApi;

namespace DesktopClient.Agent.Library.Services.PrinterProvisioning.Providers;

public class ProvisioningPrintersProviderFactory
{
    private readonly IHostnameProvider _hostnameProvider;
    private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;
    private readonly DriverStoreRepository _driverStoreRepository;

    private readonly UserSessionManager _userSessionManager;

    public ProvisioningPrintersProviderFactory(IHostnameProvider hostnameProvider, RestClientApiV3PrintServer restClientApiV3PrintServer, DriverStoreRepository driverStoreRepository, UserSessionManager userSessionManager)
    {
        _hostnameProvider = hostnameProvider;
        _restClientApiV3PrintServer = restClientApiV3PrintServer;
        _driverStoreRepository = driverStoreRepository;
        _userSessionManager = userSessionManager;
    }

    /// <summary>
    /// PrinterProvisioningService calls this when server compatibility mode is on, and CreateV2
    /// otherwise.
    /// </summary>
    public IProvisioningPrintersProvider CreateV1()
    {
        return new ProvisioningPrintersProviderV1(_userSessionManager, _driverStoreRepository);
    }

    public IProvisioningPrintersProvider CreateV2()
    {
        return new ProvisioningPrintersProviderV2(_restClientApiV3PrintServer, _hostnameProvider);
    }
}
