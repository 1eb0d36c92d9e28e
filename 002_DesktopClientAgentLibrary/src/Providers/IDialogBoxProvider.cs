/*
 * Asynchronous message and yes/no dialogs, each with and without a parent IWindow. The question
 * form resolves to the user's answer as a bool.
 */
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Window;

namespace DesktopClient.Agent.Library.Providers;

public interface IDialogBoxProvider
{
    Task ShowMessageDialogAsync(IWindow parentWindow, string title, string body, DialogBoxType type);
    Task ShowMessageDialogAsync(string title, string body, DialogBoxType type);
    Task<bool> ShowYesNoQuestionDialogAsync(IWindow parentWindow, string title, string body);
    Task<bool> ShowYesNoQuestionDialogAsync(string title, string body);
}
