/*
 * Shows print-job interaction windows one at a time for the logged-in user's session, and reports
 * through UserInteractionChanged whether such an interaction is in progress. Initialize must be
 * called to subscribe to logins. Each login hooks the session's job repository, so that job
 * changes call CheckRemainingJobs, which shows the first pending job or clears the active flag.
 * ShowLocalJob waits until the flag is free, takes it, and awaits its window closing before it
 * checks the queue again. Every flag change happens under _lock, and only CheckRemainingJobs
 * finding no jobs or a failure in ShowJob sets it back to false.
 */
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Shared.RestApi.Models.Jobs;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Models.Services.LocalJob;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.Providers.UI;

public class JobInteractionProvider : IUserInteractionMonitor
{
    private readonly UserSessionManager _userSessionManager;
    private readonly JobInteractionViewModelFactory _jobInteractionViewModelFactory;
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly QuestionProvider _questionProvider;
    private readonly IWindowsFactory _windowsFactory;
    /// <summary>
    /// Backing field for UserInteractionActive: true while a job window or a silent print is in
    /// progress; it is only changed under _lock.
    /// </summary>
    private bool _userInteractionActive;
    private readonly object _lock = new();

    public event EventHandler<UserInteractionActiveChangedEventArgs>? UserInteractionChanged;

    public bool UserInteractionActive
    {
        get => _userInteractionActive;
        // Raises UserInteractionChanged only on a real change, so a repeated true or false fires
        // no event. Every caller holds _lock, so handlers run while the lock is held.
        private set
        {
            if (_userInteractionActive == value)
                return;

            _userInteractionActive = value;
            UserInteractionChanged?.Invoke(this, new UserInteractionActiveChangedEventArgs { Active = value });
        }
    }

    public JobInteractionProvider(UserSessionManager userSessionManager, JobInteractionViewModelFactory jobInteractionViewModelFactory,
        IUiThreadProvider uiThreadProvider, QuestionProvider questionProvider, IWindowsFactory windowsFactory)
    {
        _userSessionManager = userSessionManager;
        _jobInteractionViewModelFactory = jobInteractionViewModelFactory;
        _uiThreadProvider = uiThreadProvider;
        _questionProvider = questionProvider;
        _windowsFactory = windowsFactory;
    }

    /// <summary>
    /// Only logins raised after this call are hooked.
    /// </summary>
    public void Initialize()
    {
        _userSessionManager.UserLogged += OnUserLogged;
    }

    private void OnUserLogged(object? sender, UserSession e)
    {
        lock (_lock)
        {
            e.JobRepository.JobsChanged += OnJobsChanged;
            e.SessionEnded += OnUserSessionEnded;

            // While another interaction is open, this session's jobs are picked up when that
            // interaction finishes and CheckRemainingJobs runs again.
            if (UserInteractionActive)
                return;

            CheckRemainingJobs();
        }
    }

    private void OnJobsChanged(object? sender, IEnumerable<Job> e)
    {
        lock (_lock)
        {
            // local job interaction takes priority over new jobs
            if (UserInteractionActive)
                return;

            CheckRemainingJobs();
        }
    }

    /// <summary>
    /// Shows a job passed in directly, waits for its window to close, and returns the response read
    /// from the view model, which may be null.
    /// </summary>
    public async Task<PrintJobResponse?> ShowLocalJob(Job job)
    {
        // Polls every 250 ms until the flag is free, then claims it inside the lock, so no queued
        // job window can start between the check and the claim.
        while (true)
        {
            lock (_lock)
            {
                if (!UserInteractionActive)
                {
                    UserInteractionActive = true;
                    break;
                }
            }

            await Task.Delay(250).ConfigureAwait(false);
        }

        var asyncManualResetEvent = new AsyncManualResetEvent();
        PrintJobResponse? printResponse;
        try
        {
            using var jobInteractionViewModel = await _jobInteractionViewModelFactory.CreateAsync(job, true).ConfigureAwait(false);

            var window = await _windowsFactory.CreateJobInteractionWindow(jobInteractionViewModel).ConfigureAwait(false);
            // The close handler is attached before the window is shown, so a close cannot slip
            // past the reset event.
            RegisterSetResetEventOnClosed(asyncManualResetEvent, window);
            
            await ShowWindow(window).ConfigureAwait(false);
            await asyncManualResetEvent.WaitAsync().ConfigureAwait(false);

            // Read before the using block disposes the view model at block exit.
            printResponse = jobInteractionViewModel.PrintJobResponse;
        }
        finally
        {
            // Runs whether the window closed or creation failed: it shows the next pending job, or
            // releases the flag if none remain.
            lock (_lock)
            {
                CheckRemainingJobs();
            }
        }

        return printResponse;
    }

    /// <summary>
    /// The handler removes itself on the first close, then wakes the awaiting ShowLocalJob.
    /// </summary>
    private static void RegisterSetResetEventOnClosed(AsyncManualResetEvent asyncManualResetEvent, IWindow window)
    {
        void Handler(object? sender, EventArgs eventArgs)
        {
            window.WindowClosed -= Handler;
            asyncManualResetEvent.Set();
        }

        window.WindowClosed += Handler;
    }

    /// <summary>
    /// The caller must hold _lock. Only the first job is shown; the others wait until this runs
    /// again after that job's interaction finishes. ShowJob is not awaited, so this returns and the
    /// lock is released while the job is still being shown.
    /// </summary>
    private void CheckRemainingJobs()
    {
        var userSession = _userSessionManager.UserSession;
        if (userSession != null)
        {
            var jobs = userSession.JobRepository.GetJobs();
            if (jobs.Any())
            {
                UserInteractionActive = true;
                ShowJob(jobs.First());
                return;
            }
        }

        UserInteractionActive = false;
    }

    /// <summary>
    /// Shows a window if the view model says interaction is needed, otherwise prints directly.
    /// InteractionFinished leads back to OnInteractionFinished and from there to the next job.
    /// </summary>
    private async Task ShowJob(Job job)
    {
        var interactionFinished = false;
        try
        {
            var jobInteractionViewModel = await _jobInteractionViewModelFactory.CreateAsync(job, false);
            // Lets the catch block tell whether the finished handler already ran and took over the
            // active state.
            jobInteractionViewModel.InteractionFinished += (_, _) => interactionFinished = true;
            jobInteractionViewModel.InteractionFinished += OnInteractionFinished;
            if (jobInteractionViewModel.InteractionNeeded)
            {
                var window = await _windowsFactory.CreateJobInteractionWindow(jobInteractionViewModel);
                await ShowWindow(window);
            }
            else
            {
                await jobInteractionViewModel.PrintWithoutUserInteractionAsync();
            }
        }
        catch
        {
            lock (_lock)
            {
                // If the finished handler has not run, nothing else clears the flag that
                // CheckRemainingJobs set, so it is cleared here before rethrowing.
                if (!interactionFinished)
                    UserInteractionActive = false;
            }
            throw;
        }
    }
    
    /// <summary>
    /// Disposes the finished view model. It then either processes its script collection in the
    /// background and rechecks the jobs afterwards, or rechecks the jobs at once.
    /// </summary>
    private void OnInteractionFinished(object? sender, EventArgs e)
    {
        if (sender is not JobInteractionViewModel)
            throw new InvalidOperationException($"Expected JobInteractionViewModel class type instead of {sender?.GetType()}");
        // The view model is disposed when this handler returns, so the script collection is read
        // into a local before the background task starts.
        using var userInteractionViewModel = sender as JobInteractionViewModel;
        lock (_lock)
        {
            if (userInteractionViewModel.JobScriptCollection != null)
            {
                var scriptCollection = userInteractionViewModel.JobScriptCollection;
                // Runs on the thread pool so that _lock is not held while the questions are
                // processed; ProcessScriptCollection takes the lock again before it rechecks.
                Task.Run(async () =>
                {
                    await ProcessScriptCollection(scriptCollection);
                });
            }
            else
            {
                CheckRemainingJobs();
            }
        }
    }

    private async Task ProcessScriptCollection(JobScriptInteractionCollection scriptCollection)
    {
        await _questionProvider.ProcessScriptCollection(_userSessionManager.UserSession, scriptCollection);
        lock (_lock)
        {
            CheckRemainingJobs();
        }
    }

    /// <summary>
    /// Detaches both handlers from the ended session, so its job repository no longer triggers job
    /// checks.
    /// </summary>
    private void OnUserSessionEnded(object? sender, EventArgs e)
    {
        if (sender is UserSession session)
        {
            session.SessionEnded -= OnUserSessionEnded;
            session.JobRepository.JobsChanged -= OnJobsChanged;
        }
    }
    
    /// <summary>
    /// Show is marshalled to the UI thread, because callers may be running on thread-pool threads
    /// after ConfigureAwait(false).
    /// </summary>
    private Task ShowWindow(IWindow window)
    {
        return _uiThreadProvider.InvokeAsync(window.Show);
    }
}
