/*
 * Answers configuration queries from the IPC side by delegating to the connection-info provider,
 * the compatibility checker, the server and basic configuration providers, and the client
 * configuration manager. Most methods pass on an existing value or task without extra work.
 * RefreshConfigurationAsync triggers a single fetch and turns host-unavailable errors into an IPC
 * error with code 503.
 */
using DesktopClient.Ipc.Common.Services;
using DesktopClient.Service.Configuration;
using DesktopClient.Service.CompatibilityChecker;
using DesktopClient.Service.Jobs.FallbackPrinting;
using DesktopClient.Service.Providers;
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models.ServerConfig;
using DesktopClient.Shared.Services;
using JetBrains.Annotations;
using Microsoft.Extensions.Options;
using Sellerex.Extensions;

namespace DesktopClient.Service.Configuration;

internal class ConfigurationService:IConfigurationService
{
    private readonly IPrintServerConnectionInfoProvider _printServerConnectionInfoProvider;
    private readonly ICompatibilityChecker _compatibilityChecker;
    private readonly ServerConfigurationProvider _serverConfigProvider;
    private readonly ClientConfigurationManager _clientConfigurationManager;
    private readonly BasicConfigurationProvider _basicConfigurationProvider;

    public ConfigurationService(
        IPrintServerConnectionInfoProvider printServerConnectionInfoProvider,
        ICompatibilityChecker compatibilityChecker,
        ServerConfigurationProvider serverConfigProvider,
        ClientConfigurationManager clientConfigurationManager,
        BasicConfigurationProvider basicConfigurationProvider)
    {
        _printServerConnectionInfoProvider = printServerConnectionInfoProvider;
        _compatibilityChecker = compatibilityChecker;
        _serverConfigProvider = serverConfigProvider;
        _clientConfigurationManager = clientConfigurationManager;
        _basicConfigurationProvider = basicConfigurationProvider;
    }

    public Task<ConnectionInfo> GetConnectionInfoAsync()
    {
        // Wraps the connection info current at call time in a completed task; nothing is awaited.
        return Task.FromResult(_printServerConnectionInfoProvider.ConnectionInfo);
    }
    
    public Task<ServerConfig> GetServerConfigAsync()
    {
        // Returns the task exposed by the provider, so every caller waits for and sees the same
        // result or failure.
        return _serverConfigProvider.ServerConfig.Task;
    }

    public Task<CompatiblityCheckResult> IsServerCompatibleAsync()
    {
        return _compatibilityChecker.IsCompatibleAsync();
    }

    /// <summary>
    /// Gets configuration from the print server and saves it into storage.
    /// </summary>
    /// <exception cref="IpcException">Server is not available</exception>
    public async Task RefreshConfigurationAsync()
    {
        try
        {
        // Uses CancellationToken.None and no retry policy, so one failed request ends the call and
        // nothing here can cancel it.
        await _clientConfigurationManager.GetConfigurationAsync(CancellationToken.None);
        }
        catch (Exception e) when(e.IsHostUnavailableException())
        {
            // Only host-unavailable errors are wrapped with code 503; any other exception reaches
            // the IPC caller unchanged.
            throw new IpcException(e, 503);
        }
    }

    /// <summary>
    /// Waits for client configuration if it is not available. If it is, exit immediately.
    /// </summary>
    public Task WaitForClientConfigurationAsync()
    {
        // Blocks only while no configuration has been restored from storage or fetched.
        return _clientConfigurationManager.WaitForConfigurationAsync();
    }

    public Task<BasicConfigurationInfo> GetBasicConfigurationInfoAsync()
    {
        return _basicConfigurationProvider.GetBasicConfigurationInfoAsync();
    }
}
