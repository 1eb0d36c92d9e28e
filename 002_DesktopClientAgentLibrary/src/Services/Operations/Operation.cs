/*
 * Base type for user-visible operations. Subclasses implement RunAsync and signal status changes
 * through Updated, and disposal marks completion. The stopwatch starts when the object is
 * constructed. Dispose stops it and raises OperationFinished, which other code uses to dispose the
 * operation's scope and drop it from the running list.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.Providers;

using System.Diagnostics;

namespace DesktopClient.Agent.Library.Services.Operations;

public abstract class Operation : IDisposable
{
    private bool _disposedValue;

    public abstract string Name { get; }
    public abstract string TranslatedName { get; }
    public Stopwatch StopWatch { get; } = Stopwatch.StartNew();

    public abstract Task<bool> RunAsync(CancellationToken ct);

    internal event EventHandler? StateWindowActivationRequested;
    public event EventHandler? OperationFinished;
    public event EventHandler? StatusUpdated;

    protected void Updated() => StatusUpdated?.Invoke(this, EventArgs.Empty);

    public string? Detail { get; protected set; }
    public string DetailProgressCounter { get; protected set; }
    public virtual bool ActiveStateWindow { get; protected set; } = false;

    public OperationInteractiveCommand? InteractiveCommand { get; internal set; }

    protected virtual void Dispose(bool disposing)
    {
        // The flag turns repeated Dispose calls into no-ops, so OperationFinished fires at most
        // once per instance.
        if (!_disposedValue)
        {
            if (disposing)
            {
                StopWatch.Stop();
                OperationFinished?.Invoke(this, EventArgs.Empty);
            }

            _disposedValue = true;
        }
    }

    protected void RequestStateWindowActivation()
    {
        StateWindowActivationRequested?.Invoke(this, EventArgs.Empty);
    }

    #region - IDisposable implementation -

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    #endregion

}
