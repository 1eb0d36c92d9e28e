/*
 * Runs the registered connection pre-checks in ExecutionOrder, stops at the first failure, and
 * raises ValidationStateChanged whenever the outcome differs from the last one recorded.
 * GetValidationStateInfoAsync evaluates every check. When a single check reports its own change,
 * only the checks that do not call the API are re-run. InitializeAsync must be called before
 * check-level changes are observed. One AsyncLock serializes evaluations and guards the recorded
 * state and the last logged error.
 */
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks;

public class PreConnectionValidationService
{
    public event EventHandler<ValidationStateChangedEventArgs>? ValidationStateChanged;

    private readonly ILogger _logger;
    private readonly IEnumerable<IConnectionPreCheck> _preChecks;
    private readonly AsyncLock _lock = new();

    private ValidationStateInfo _currentValidationState;
    private string? _lastLoggedErrorMessage;

    public PreConnectionValidationService(ILogger<PreConnectionValidationService> logger, IEnumerable<IConnectionPreCheck> preChecks)
    {
        _logger = logger;
        // The checks are sorted and materialized once, so every evaluation uses the same order and
        // instances.
        _preChecks = preChecks.OrderBy(check => check.ExecutionOrder).ToArray();
    }

    public Task InitializeAsync()
    {
        foreach (var preCheck in _preChecks)
        {
            preCheck.ValidationStateChanged += OnValidationStateChanged;
        }
        
        return Task.CompletedTask;
    }

    public async Task<ValidationStateInfo> GetValidationStateInfoAsync()
    {
        using (await _lock.LockAsync())
        {
            return await EvaluateValidationStateAsync(_preChecks);
        }
    }

    private async void OnValidationStateChanged(object? sender, ValidationStateChangedEventArgs e)
    {
        using (await _lock.LockAsync())
        {
            // A pass here reflects only the non-API checks. It still replaces the recorded state,
            // even if an API check failed on the previous full run.
            var nonAPIChecks = _preChecks.Where(check => !check.CallsAPI);
            await EvaluateValidationStateAsync(nonAPIChecks);
        }
    }

    private async Task<ValidationStateInfo> EvaluateValidationStateAsync(IEnumerable<IConnectionPreCheck> checks)
    {
        var newState = await RunPreChecksAsync(checks);

        // The recorded state starts null, so the first evaluation always raises the event. The
        // comparison ignores Error and CheckAction, so a new Error with the same TranslatedError
        // raises nothing. Handlers run under the lock, before the field is updated.
        if (newState != _currentValidationState)
        {
            ValidationStateChanged?.Invoke(this, new ValidationStateChangedEventArgs(newState));
            _currentValidationState = newState;
        }

        return newState;
    }

    private async Task<ValidationStateInfo> RunPreChecksAsync(IEnumerable<IConnectionPreCheck> checks)
    {
        foreach (var check in checks)
        {
            try
            {
                var result = await check.Check();

                switch (result.State)
                {
                    case ValidationState.PassedWithWarnings:
                        _logger.LogWarning("Pre-check passed with warnings | Name={Name}", check.Name);
                        break;

                    case ValidationState.Failed:
                        // A repeated failure, as on each retry, is logged only once. The field is
                        // not cleared on a pass, so the same error recurring later stays unlogged.
                        if (_lastLoggedErrorMessage != result.Error)
                        {
                            _lastLoggedErrorMessage = result.Error;
                            _logger.LogWarning("Pre-check failed | Name={Name} | ErrorDetail={Error}", check.Name, result.Error);
                        }
                        return result;
                }
            }
            catch (DesktopClient.Ipc.Client.ClientIsNotConnectedException ex)
            {
                // A throwing check is logged and skipped, so it never fails the validation.
                _logger.LogError("Pre-check threw connection exception | Name={Name} | Error={Message}", check.Name,ex.Message);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Pre-check threw exception | Name={Name} | Error={Message}", check.Name, ex.Message);
            }
        }

        // Warnings are not carried into the result: a run with warnings but no failure returns
        // plain Passed.
        return new ValidationStateInfo { State = ValidationState.Passed };
    }
}

public class ValidationStateChangedEventArgs : EventArgs
{
    public ValidationStateInfo ValidationInfo { get; }

    public ValidationStateChangedEventArgs(ValidationStateInfo stateInfo)
    {
        ValidationInfo = stateInfo;
    }
}

public record CheckAction(string TranslatedTitle, Action Action);

public sealed class ValidationStateInfo : IEquatable<ValidationStateInfo?>
{
    public ValidationState State { get; set; }

    public bool IsHealthy => State != ValidationState.Failed;

    public string? TranslatedError { get; set; }

    public string? Error { get; set; }

    public CheckAction? CheckAction { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as ValidationStateInfo);
    }

    /// <summary>
    /// Equality uses State and TranslatedError, and IsHealthy follows from State. The operators
    /// below route through this method via EqualityComparer, which also handles nulls.
    /// </summary>
    public bool Equals(ValidationStateInfo? other)
    {
        return other is not null &&
               State == other.State &&
               IsHealthy == other.IsHealthy &&
               TranslatedError == other.TranslatedError;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(State, IsHealthy, TranslatedError);
    }

    public static bool operator ==(ValidationStateInfo? left, ValidationStateInfo? right)
    {
        return EqualityComparer<ValidationStateInfo>.Default.Equals(left, right);
    }

    public static bool operator !=(ValidationStateInfo? left, ValidationStateInfo? right)
    {
        return !(left == right);
    }
}
