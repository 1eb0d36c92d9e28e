/*
 * Asynchronously creates each window: job, fallback and about windows from view models; OAuth2 and
 * login windows from a LoginContextBase; and a driver-capture window without input. A
 * script-interaction window is built from a job and question.
 */
using System.Threading.Tasks;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Agent.Library.Window;

public interface IWindowsFactory
{
    Task<IWindow> CreateJobInteractionWindow(JobInteractionViewModel jobInteractionViewModel);

    Task<IUserScriptInteractionWindow> CreateUserScriptInteractionWindow(Job job, Question question);

    Task<IWindow> CreateOAuth2Window(LoginContextBase ctx);
    Task<IWindow> CreateLoginWindow(LoginContextBase ctx);

    Task<IWindow> CreateFallbackWindow(FallbackViewModel fallbackViewModel);

    Task<IWindow> CreateCaptureDriversWindow();
    Task<IWindow> CreateAboutWindow(AboutViewModel aboutViewModel);
}
