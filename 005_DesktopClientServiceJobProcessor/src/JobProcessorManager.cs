/*
 * Connects the job processor library, reached through JobProcessorCaller, to the service host.
 * StartAsync starts the library with the fixed start options and a create-job callback, pushes the
 * current printer list, then subscribes to option changes; StopAsync unsubscribes before stopping
 * the library. Jobs that come back through the callback are mapped onto ReceiveJobParams and
 * handed to the job receiver, whose response is returned. Every configure call logs its outcome
 * and then passes the response to EnsureSuccessResult.
 */
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sellerex.Async;
using Sellerex.Options;

namespace DesktopClient.Service.JobProcessor;

internal sealed class JobProcessorManager : IJobProcessorManager, IStartableService
{
    private readonly ILogger _logger;
    private IDisposable? _optionsChanged;
    private readonly CreateJobDelegate _delegate;
    private readonly IJobReceiver _jobReceiver;
    private readonly JobProcessorStartOptions _startOptions;
    private readonly OptionsMonitorExtended<JobProcessorDynamicOptions> _dynamicOptionsMonitor;

    public JobProcessorManager(
        ILogger<JobProcessorManager> logger,
        IOptions<JobProcessorStartOptions> startOptions,
        OptionsMonitorExtended<JobProcessorDynamicOptions> jobProcessorDynamicOptionsMonitor,
        IJobReceiver jobReceiver)
    {
        _logger = logger;
        _startOptions = startOptions.Value;
        _dynamicOptionsMonitor = jobProcessorDynamicOptionsMonitor;
        // Kept in a field so the same delegate instance passed to Start stays referenced by the
        // manager.
        _delegate = new CreateJobDelegate(CreateJob);
        _jobReceiver = jobReceiver;
    }

    private ReceiveJobResponse CreateJob(Models.CreateJob createJob)
    {
        // The mapping is positional: FilePath becomes JobFile and PrinterName becomes Queue, while
        // PrinterId, FileName, IpAddress, DocumentFormat and ProjectId are not passed on.
        return _jobReceiver.ReceiveJob(new ReceiveJobParams(
            createJob.FilePath,
            createJob.Name,
            createJob.Hostname,
            createJob.PrinterName,
            createJob.UserName,
            createJob.Size,
            createJob.ReleaseOptions));
    }

    private void OnOptionsChanged(JobProcessorDynamicOptions options)
    {
        ConfigureJobProcessor(options);
    }

    public Task StartAsync(CancellationToken ct)
    {
        JobProcessorCaller.Start(_startOptions, _delegate).EnsureSuccessResult();
        // Configuration runs after Start and before subscribing, so the initial printer list is
        // applied even if no change ever arrives.
        ConfigureJobProcessor(_dynamicOptionsMonitor.CurrentValue);
        _optionsChanged = _dynamicOptionsMonitor.OnChange(OnOptionsChanged);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken ct)
    {
        _optionsChanged?.Dispose();
        JobProcessorCaller.Stop().EnsureSuccessResult();
        return Task.CompletedTask;
    }

    private void ConfigureJobProcessor(JobProcessorDynamicOptions options)
    {
        JobProcessorResponse response = JobProcessorCaller.Configure(options);
        if (response.IsSuccess())
        {
            _logger.LogInformation("Job processor configured. | IppPrinters={IppPrinters}", options.IppPrinters);
        }
        else
        {
            _logger.LogError("Configuring job processor library failed. | IppPrinters={IppPrinters} | Error={Message}", options.IppPrinters, response.ErrorMessage);
        }
        response.EnsureSuccessResult();
    }

    public void ConfigureIppPrinters(IEnumerable<IppPrinter> ippPrinters)
    {
        // Changes the monitor's current options object in place, then sends it to the library
        // through the same logging path.
        _dynamicOptionsMonitor.CurrentValue.IppPrinters = ippPrinters;
        ConfigureJobProcessor(_dynamicOptionsMonitor.CurrentValue);
    }
}
