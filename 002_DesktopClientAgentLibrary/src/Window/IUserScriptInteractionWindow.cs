/*
 * Extends IWindow with the QuestionResult the window ends up holding.
 */
using DesktopClient.Agent.Library.Providers.UI;

namespace DesktopClient.Agent.Library.Window;

public interface IUserScriptInteractionWindow : IWindow
{
    QuestionResult QuestionResult { get; }
}
