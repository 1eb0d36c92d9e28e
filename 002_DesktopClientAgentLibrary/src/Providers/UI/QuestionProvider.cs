/*
 * Runs server-sent script interactions for a user's jobs. For each script, the matching job is
 * found and each question is shown in a window, one at a time. The answers are then sent back, and
 * any follow-up script collection the server returns is processed the same way, recursively. A
 * UserLoggedOut result travels up through every level and stops all further processing. A Delete
 * result deletes the job and stops only that job's questions.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Shared.RestApi.Models.Jobs;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.Providers.UI;

public class QuestionProvider
{
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly IWindowsFactory _windowsFactory;
    private readonly InteractionUserErrorProvider _interactionUserErrorProvider;

    public QuestionProvider(IWindowsFactory windowsFactory, IUiThreadProvider uiThreadProvider, InteractionUserErrorProvider interactionUserErrorProvider)
    {
        _uiThreadProvider = uiThreadProvider;
        _windowsFactory = windowsFactory;
        _interactionUserErrorProvider = interactionUserErrorProvider;
    }

    public async Task ProcessScriptCollection(UserSession userSession, JobScriptInteractionCollection scriptCollection)
    {
        // The QuestionResult is discarded, so callers cannot tell whether processing stopped
        // because the user logged out.
        await ProcessScripts(userSession, scriptCollection);
    }

    private async Task<QuestionResult> ProcessScripts(UserSession userSession, JobScriptInteractionCollection scriptCollection)
    {
        foreach (var script in scriptCollection.Scripts)
        {
            // Scripts whose job is not in the session's repository are skipped silently.
            var job = userSession.JobRepository.GetJobs().FirstOrDefault(x => script.JobId == x.Id);
            // Only UserLoggedOut stops the loop. A Delete result for one job still lets the next
            // script run.
            if (job != null && await ProcessQuestions(userSession, job, script.FieldSets) == QuestionResult.UserLoggedOut)
            { // user logged out
                return QuestionResult.UserLoggedOut; // cancel processing job!
            }
        }

        return QuestionResult.Ok;
    }

    private async Task<QuestionResult> ProcessQuestions(UserSession userSession, Job job, Questions questions)
    {
        foreach (var question in questions)
        {
            // Questions made only of radio fields are not shown, but their answers still go out
            // with questions.Answers. TrueForAll is true for an empty field list, so a question
            // with no fields is skipped too.
            if (!question.Fields.TrueForAll(x => x.Type == FieldType.Radio)) // except radio buttons 
            {
                var result = await ShowQuestion(job, question);
                // Any result other than Delete or UserLoggedOut moves on to the next question.
                switch (result)
                {
                    case QuestionResult.Delete:
                        await userSession.JobRepository.Delete(job);
                        return result; // cancel processing job!
                    case QuestionResult.UserLoggedOut:
                        return result; // user logged out during script execution => showing question => no business for us.
                }
            }
        }

        JobScriptInteractionCollection? scriptCollectionResult = null;

        try
        {
            // Answers are submitted only after every question of this set has been handled. The
            // call may return a follow-up collection.
            scriptCollectionResult = await userSession.JobRepository.ProcessScript(job, questions.Answers);
        }
        catch(Exception ex) {
            // A failed submission is reported through the error provider. Processing then
            // continues with a null result, so the method returns Ok.
            await _interactionUserErrorProvider.ProcessExceptionOnPerformingScriptInteraction(ex);
        }

        if (scriptCollectionResult != null)
        {
            // Recurses for as long as the server keeps returning follow-up scripts.
            if (await ProcessScripts(userSession, scriptCollectionResult) == QuestionResult.UserLoggedOut)
            {
                return QuestionResult.UserLoggedOut;
            }
        }

            return QuestionResult.Ok;
    }


    private async Task<QuestionResult> ShowQuestion(Job job, Question question)
    {
        var windowClosedEvent = new AsyncManualResetEvent();

        var window = await _windowsFactory.CreateUserScriptInteractionWindow(job, question);
        // The close handler is attached before the window is shown, so an immediate close cannot
        // be missed.
        window.WindowClosed += (sender, eventArgs) =>
        {
            windowClosedEvent.Set();
        };

        // Show must run on the UI thread. This await covers only the dispatch, and the wait for
        // the user happens on the next line.
        await _uiThreadProvider.InvokeAsync(window.Show);

        await windowClosedEvent.WaitAsync();

        // The window's answer is read only after the close event has fired.
        return window.QuestionResult;
    }
}
