/*
 * Keeps an observable list of view models for the running operations, for UI binding. After
 * InitializeAsync subscribes to the factory, each created operation gets a view model added on the
 * UI thread, and its OperationFinished event later removes it. Both handlers take the same async
 * lock, so additions and removals do not interleave. An operation that finishes in under 750 ms
 * stays listed until 750 ms have passed since it was created.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Providers;

using Microsoft.Extensions.Logging;

using Nito.AsyncEx;

using System.Collections.ObjectModel;


namespace DesktopClient.Agent.Library.Services.Operations;

public class RunningOperationsMonitor : IDisposable
{
    private bool _disposedValue;
    private readonly ILogger _logger;
    private readonly OperationsFactory _operationFactory;
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly AsyncLock _asyncLock = new();
    /// <summary>
    /// Maps each operation to its view model, so the finish handler can find the entry to remove
    /// from RunningOperations.
    /// </summary>
    private readonly Dictionary<Operation, RunningOperationViewModel> _operation2ViewModel = new();

    public ObservableCollection<RunningOperationViewModel> RunningOperations { get; } = new();

    public RunningOperationsMonitor(ILogger<RunningOperationsMonitor> logger, OperationsFactory operationsFactory, IUiThreadProvider uiThreadProvider)
    {
        _logger = logger;
        _operationFactory = operationsFactory;
        _uiThreadProvider = uiThreadProvider;
    }

    public Task InitializeAsync()
    {
        _operationFactory.OperationCreated += OnOperationCreated;

        return Task.CompletedTask;
    }

    private async void OnOperationCreated(object? sender, Operation operation)
    {
        operation.OperationFinished += OnOperationFinished;

        using var _ = await _asyncLock.LockAsync();

        await _uiThreadProvider.InvokeAsync(() =>
        {
            var operationViewModel = new RunningOperationViewModel(operation, _uiThreadProvider);
            RunningOperations.Add(operationViewModel);
            _operation2ViewModel.Add(operation, operationViewModel);
            _logger.LogInformation("Running operation created. | Name={OperationName}", operation.Name);
        });
    }

    private async void OnOperationFinished(object? sender, EventArgs e)
    {
        using var _ = await _asyncLock.LockAsync();

        var operation = (Operation)sender!;

        var elapsedTime = operation.StopWatch.Elapsed;
        // Example: an operation that took 200 ms leaves 550 ms to wait before removal, while one
        // that took 900 ms gives a negative value and is removed at once. The delay runs while the
        // lock is held, so other additions and removals wait behind it.
        var remainingTime = TimeSpan.FromMilliseconds(750) - elapsedTime;

        _logger.LogInformation("Running operation finished. | Name={OperationName} | CompletedIn={CompletedIn}", operation.Name, elapsedTime.ToString("mm':'ss"));

        if (remainingTime > TimeSpan.Zero)
        {
            await Task.Delay(remainingTime);
        }

        await _uiThreadProvider.InvokeAsync(() =>
        {
            RunningOperations.Remove(_operation2ViewModel[operation]);
            _operation2ViewModel.Remove(operation);
        });
    }

    #region - IDisposable implementation -

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                _operationFactory.OperationCreated -= OnOperationCreated;
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
