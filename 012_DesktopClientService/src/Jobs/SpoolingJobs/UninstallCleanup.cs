/*
 * Cleanup step that uses the print server's REST API to delete the server-side jobs belonging to
 * locally stored Ready jobs that carry a server id.
 */
using System.Threading;
using DesktopClient.Service.Jobs.Storage;
using DesktopClient.Shared.RestApi;
using Microsoft.Extensions.Logging;
using Sellerex;

namespace DesktopClient.Service.Jobs.SpoolingJobs;

internal class UninstallCleanup: IUninstallCleanup {
    public string Name => "Cleanup client spooling jobs";
    private readonly ILogger _logger;
    private readonly JobStorage _jobStorage;
    private readonly RestClientApiV3PrintServer _restClientApiV3PrintServer;

    public UninstallCleanup(ILogger<UninstallCleanup> logger, 
                            JobStorage jobStorage, 
                            RestClientApiV3PrintServer restClientApiV3PrintServer) {
        _logger = logger;
        _jobStorage = jobStorage;
        _restClientApiV3PrintServer = restClientApiV3PrintServer;
    }
    
    public async Task CleanUpAsync(CancellationToken cancellationToken) {
        // Only Ready jobs with a server id hold a server-side job; upgraded jobs have none yet.
        var jobIds = _jobStorage.GetSpoolJobs()
                              .Where(job => job.State == Shared.Models.Jobs.JobState.Ready && job.ServerId.HasValue)
                              .Select(job => job.ServerId!.Value);
        
        // jobIds is a deferred query over the list read once from storage. Returning here avoids
        // any server request when nothing matches.
        if(!jobIds.Any()) return;
        
        _logger.LogInformation("Deleting server jobs... | JobIds={JobIds}", jobIds);
        // Failures, including cancellation, are logged and not rethrown, so CleanUpAsync completes
        // normally even when the server cannot be reached.
        try {
            await _restClientApiV3PrintServer.DeleteJobs(jobIds, cancellationToken);
        } catch (Exception ex) {
            _logger.LogError(ex, "Deleting server jobs failed...");
        }
    }
}
