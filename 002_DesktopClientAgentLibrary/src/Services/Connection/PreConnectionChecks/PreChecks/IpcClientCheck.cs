/*
 * Reports whether the IPC client is connected to the desktop client service. On connect or
 * disconnect events it logs and raises ValidationStateChanged with a freshly computed state, and
 * Check returns the same computation.
 */
using DesktopClient.Ipc.Client;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;

internal class IpcClientCheck : IConnectionPreCheck
{
  private readonly ILogger _logger;
  private readonly IpcClient _ipcClient;
  private readonly ITranslationProvider _translationProvider;

  public IpcClientCheck(ILogger<IpcClientCheck> logger, ITranslationProvider translationProvider, IpcClient ipcClient)
  {
    _translationProvider = translationProvider;
    _logger = logger;
    _ipcClient = ipcClient;
    _ipcClient.ClientConnected += OnClientConnected;
    _ipcClient.ClientDisconnected += OnClientDisconnected;
  }

  private void OnClientDisconnected(object sender, EventArgs e)
  {
    _logger.LogWarning("Service disconnected");
    // The state is rebuilt from IsConnected at raise time rather than taken from which event
    // fired.
    ValidationStateChanged?.Invoke(this, new ValidationStateChangedEventArgs(StateInfo));
  }

  private void OnClientConnected(object sender, EventArgs e)
  {
    _logger.LogInformation("Service connected");
    ValidationStateChanged?.Invoke(this, new ValidationStateChangedEventArgs(StateInfo));
  }

  public int ExecutionOrder => 1;

  public string Name => "DesktopClientService";

  public event EventHandler<ValidationStateChangedEventArgs> ValidationStateChanged;

  public bool CallsAPI => false;

  /// <summary>
  /// Each read creates a new instance. A disconnected client gives Failed with both untranslated
  /// and translated error text; otherwise the result is Passed.
  /// </summary>
  private ValidationStateInfo StateInfo
  {
    get
    {
      if (!_ipcClient.IsConnected)
      {
        return new ValidationStateInfo
        {
          State = ValidationState.Failed,
          TranslatedError = _translationProvider.GetTranslation("HealthCheck.DesktopClientServiceIsNotRunning"),
          Error = "Desktop client service is not running."
        };
      }

      return new ValidationStateInfo { State = ValidationState.Passed };
    }
  }

  public Task<ValidationStateInfo> Check() => Task.FromResult(StateInfo);
}
