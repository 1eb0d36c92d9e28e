/*
 * Shows error dialogs for failed user actions. Each public method picks the title key for its
 * action. The body is the busy-or-unavailable message when the exception is a host-unavailable
 * error and the unexpected-error message otherwise. The project and job methods show the dialog on
 * the given window, while the script-interaction method uses the overload without a window.
 */
using System;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Providers;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Library.Providers.UserErrorProviders;

public class InteractionUserErrorProvider : IUserErrorProvider
{
    /// <summary>
    /// Translation keys for dialog titles, one per action.
    /// </summary>
    private const string ScriptInteractionFailedTranslationKey = "Errors.ScriptInteraction.Failed";
    private const string FavoriteProjectFailedTranslationKey = "Errors.JobInteraction.FavoriteProjectFailed";
	private const string PrintingJobsFailedTranslationKey = "Errors.JobInteraction.PrintingJobsFailed";
	private const string DeletingJobsFailedTranslationKey = "Errors.JobInteraction.DeletingJobsFailed";

	private readonly IDialogBoxProvider _messageBoxProvider;
    private readonly ITranslationProvider _translationProvider;

    public InteractionUserErrorProvider(ITranslationProvider translationProvider, IDialogBoxProvider messageBoxProvider)
    {
        _translationProvider = translationProvider;
        _messageBoxProvider = messageBoxProvider;
    }

    public Task ProcessExceptionOnSetProject(IWindow window, Exception exception)
    {
        return ProcessException(window, exception, FavoriteProjectFailedTranslationKey);
    }

    public Task ProcessExceptionOnPrintingJobs(IWindow window, Exception exception)
    {
        return ProcessException(window, exception, PrintingJobsFailedTranslationKey);
    }

    public Task ProcessExceptionOnDeletingJobs(IWindow window, Exception exception)
    {
        return ProcessException(window, exception, DeletingJobsFailedTranslationKey);
    }

    /// <summary>
    /// Makes the same two-way choice as ProcessException but calls the dialog overload that takes
    /// no window.
    /// </summary>
    public Task ProcessExceptionOnPerformingScriptInteraction(Exception exception)
    {
        if (exception.IsHostUnavailableException())
        {
            return _messageBoxProvider.ShowMessageDialogAsync(_translationProvider.GetTranslation(ScriptInteractionFailedTranslationKey),
                _translationProvider.GetTranslation("Errors.ServerIsBusyOrUnavailable"),
                DialogBoxType.Error);
        }

        return _messageBoxProvider.ShowMessageDialogAsync(_translationProvider.GetTranslation(ScriptInteractionFailedTranslationKey),
            _translationProvider.GetTranslation("Errors.UnexpectedError"),
            DialogBoxType.Error);
    }

    private Task ProcessException(IWindow window, Exception ex, string titleLangKey)
    {
        // Any exception that IsHostUnavailableException does not recognize gets the generic
        // unexpected-error text.
        if (ex.IsHostUnavailableException())
        {
            return _messageBoxProvider.ShowMessageDialogAsync(window,
                _translationProvider.GetTranslation(titleLangKey),
                _translationProvider.GetTranslation("Errors.ServerIsBusyOrUnavailable"),
                DialogBoxType.Error);
        }

        return _messageBoxProvider.ShowMessageDialogAsync(window,
            _translationProvider.GetTranslation(titleLangKey),
            _translationProvider.GetTranslation("Errors.UnexpectedError"),
            DialogBoxType.Error);
    }
}
