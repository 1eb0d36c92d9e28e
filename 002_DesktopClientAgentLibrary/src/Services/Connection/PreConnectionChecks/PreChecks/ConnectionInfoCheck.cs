/*
 * Reports whether print server connection info is available. Check reads the provider directly.
 * The provider's change event pushes Failed or Passed to subscribers only when availability flips
 * between null and non-null.
 */
using DesktopClient.Shared.Configuration;
using DesktopClient.Shared.Providers;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks.PreChecks;

internal class ConnectionInfoCheck : IConnectionPreCheck
{
  /// <summary>
  /// Holds the last seen availability, so repeated changes with the same availability raise no
  /// event.
  /// </summary>
  private bool _printServerAddressAvailable;
  private readonly IPrintServerConnectionInfoProvider _printServerConnectionInfoProvider;
  /// <summary>
  /// Both results are created once and the same instances are returned and raised every time.
  /// </summary>
  private readonly ValidationStateInfo _errorState;
  private readonly ValidationStateInfo _okState;

  public ConnectionInfoCheck(
    IPrintServerConnectionInfoProvider printServerConnectionInfoProvider,
    ITranslationProvider translationProvider)
  {
    _printServerConnectionInfoProvider = printServerConnectionInfoProvider;
    _printServerAddressAvailable = _printServerConnectionInfoProvider.ConnectionInfo != null;
    _printServerConnectionInfoProvider.ConnectionInfoChanged += OnConnectionInfoChanged;
    _errorState = new ValidationStateInfo { State = ValidationState.Failed, TranslatedError = translationProvider.GetTranslation("HealthCheck.PrintServerAddressNotAvailableYet") };
    _okState = new ValidationStateInfo { State = ValidationState.Passed };
  }

  public int ExecutionOrder => 4;

  public string Name => "PrintServerAddressAvailableHealthCheck";

  public event EventHandler<ValidationStateChangedEventArgs> ValidationStateChanged;

  public bool CallsAPI => false;

  /// <summary>
  /// Example: the flag is true and null arrives, so it becomes false and the error state is raised.
  /// A second null then raises nothing, and a new non-null value raises the ok state.
  /// </summary>
  private void OnConnectionInfoChanged(object sender, ConnectionInfo e)
  {
    if (_printServerAddressAvailable && e == null)
    {
      _printServerAddressAvailable = false;
      ValidationStateChanged?.Invoke(this, new ValidationStateChangedEventArgs(_errorState));
    }
    else if (!_printServerAddressAvailable && e != null)
    {
      _printServerAddressAvailable = true;
      ValidationStateChanged?.Invoke(this, new ValidationStateChangedEventArgs(_okState));
    }
  }

  /// <summary>
  /// Reads the provider's current value rather than the flag, so it is correct even before any
  /// change event.
  /// </summary>
  public Task<ValidationStateInfo> Check() =>
    Task.FromResult(_printServerConnectionInfoProvider.ConnectionInfo != null ? _okState : _errorState);
}
