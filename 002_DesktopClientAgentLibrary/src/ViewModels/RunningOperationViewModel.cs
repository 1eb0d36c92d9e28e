/*
 * Mirrors a running Operation's name, detail, progress label and interactive command for binding.
 * It subscribes to the operation's events and copies the values on the UI thread whenever the
 * status changes. When the operation finishes, the status and finished handlers are removed.
 * Requests to activate the state window are still forwarded on the UI thread.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Services.Operations;
using System;

namespace DesktopClient.Agent.Library.ViewModels;

public class RunningOperationViewModel : NotifyPropertyModel
{
    private readonly Operation _operation;
    private readonly IUiThreadProvider _uiThreadProvider;
    private string _name;
    private string _detail;
    private string _detailProgressLabel;
    private OperationInteractiveCommand _command;

    public string Name
    {
        get => _name;
        set => SetValue(ref _name, value);
    }

    public string Detail
    {
        get => _detail;
        set => SetValue(ref _detail, value);
    }
    public string DetailProgressLabel
    {
        get => _detailProgressLabel;
        set => SetValue(ref _detailProgressLabel, value);
    }

    public OperationInteractiveCommand InteractiveCommand
    {
        get => _command;
        set => SetValue(ref _command, value);
    }

    public event EventHandler StateWindowActivationRequested;

    public RunningOperationViewModel(Operation operation, IUiThreadProvider uiThreadProvider)
    {
        _operation = operation;
        _uiThreadProvider = uiThreadProvider;

        operation.StatusUpdated += OnStatusUpdated;
        operation.OperationFinished += OnOperationFinished;
        operation.StateWindowActivationRequested += OnStateWindowActivationRequested;

        // The first copy runs on the constructing thread, before any status event arrives.
        UpdateValues();
    }

    private void OnStateWindowActivationRequested(object sender, EventArgs e)
    {
        _uiThreadProvider.InvokeAsync(() => StateWindowActivationRequested?.Invoke(sender, e));
    }

    private void OnOperationFinished(object sender, EventArgs e)
    {
        // Only these two handlers are removed, so window activation requests keep being forwarded
        // after the operation finishes.
        _operation.StatusUpdated -= OnStatusUpdated;
        _operation.OperationFinished -= OnOperationFinished;
    }

    /// <summary>
    /// Event handlers must return void, so this awaits the UI-thread update inside an async void
    /// method.
    /// </summary>
    private async void OnStatusUpdated(object sender, EventArgs e)
    {
        await _uiThreadProvider.InvokeAsync(UpdateValues);
    }

    /// <summary>
    /// Each setter goes through SetValue, so change events fire only for values that actually
    /// differ.
    /// </summary>
    private void UpdateValues()
    {
        Name = _operation.TranslatedName;
        Detail = _operation.Detail;
        DetailProgressLabel = _operation.DetailProgressCounter;
        InteractiveCommand = _operation.InteractiveCommand;
    }
}
