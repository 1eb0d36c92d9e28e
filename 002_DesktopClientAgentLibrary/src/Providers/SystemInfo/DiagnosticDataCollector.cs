/*
 * Gathers diagnostic data by awaiting each injected provider in turn and merging each result into
 * one dictionary keyed by DiagnosticData.Key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Providers.SystemInfo;

public class DiagnosticDataCollector
{
    private readonly ILogger<DiagnosticDataCollector> _logger;
    private readonly IEnumerable<IDiagnosticDataProvider> _dataProviders;

    public DiagnosticDataCollector(ILogger<DiagnosticDataCollector> logger, IEnumerable<IDiagnosticDataProvider> dataProviders)
    {
        _logger = logger;
        _dataProviders = dataProviders;
    }

    public async Task<Dictionary<string, object>> CollectDataAsync()
    {
        var collectedData = new Dictionary<string, object>();

        foreach (var dataProvider in _dataProviders)
        {
            try
            {
                var data = await dataProvider.GetDataAsync();
                // Indexer assignment, so when two providers return the same key the later one
                // overwrites the earlier one instead of throwing.
                collectedData[data.Key] = data.Value;
            }
            catch (Exception ex)
            {
                // A failing provider is logged by type name and skipped, and the remaining
                // providers are still collected. With no providers, the result is an empty
                // dictionary.
                _logger.LogError(ex, "Collecting data from a provider failed. | DataProvider={Dataprovider}", dataProvider.GetType().Name);
            }
        }
        return collectedData;
    }
}
