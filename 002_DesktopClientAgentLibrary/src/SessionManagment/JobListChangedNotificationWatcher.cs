/*
 * Forwards one user's job-list-changed messages from the print server messaging client to a local
 * JobListChanged event. The constructor subscribes to the topic for the user's current Id and
 * listens to the user's PropertyChanged. When Id changes, the old subscription is disposed and a
 * new one is opened for the new Id. Each message is logged at debug level with its job state
 * changes, then raised to listeners. Dispose ends the subscription and removes the PropertyChanged
 * handler.
 */
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.Models.Messages.Topics.JobListChanged;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using System;
using System.ComponentModel;
using System.Linq;

namespace DesktopClient.Agent.Library.SessionManagment;

public sealed class JobListChangedNotificationWatcher : IDisposable
{
	private IDisposable _jobsListChangedSubscription;

	private readonly ILogger _logger;
	private readonly SubscriberProxy<IPrintServerMessagingClient> _printServerMessagingClient;
	private readonly User _user;

    public event EventHandler<JobListChanged> JobListChanged;

	public JobListChangedNotificationWatcher(ILogger<JobListChangedNotificationWatcher> logger,
		SubscriberProxy<IPrintServerMessagingClient> printServerMessagingClient, User user)
	{
		_logger = logger;
		_printServerMessagingClient = printServerMessagingClient;
		_user = user;
		_user.PropertyChanged += OnUserPropertyChanged;
		SubscribeJobListChangedEvent();
	}

    private void OnUserPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only an Id change moves the topic, so every other user property change leaves the
        // subscription untouched.
        if (e.PropertyName != nameof(User.Id))
        {
            return;
        }

        // Disposing before resubscribing keeps at most one open subscription, since the field is
        // overwritten on the next line.
        _jobsListChangedSubscription?.Dispose();
        SubscribeJobListChangedEvent();
    }

    private void SubscribeJobListChangedEvent()
    {
        _jobsListChangedSubscription = _printServerMessagingClient.Subscribe<JobListChanged>(new JobListChangedTopic(_user.Id),
            OnJobListChanged);
    }

    private void OnJobListChanged(JobListChanged @event)
    {
        _logger.LogDebug("JobList Changed event received. | UserId={UserId} | JobStateChanges={JobStateChanges}", 
            @event.UserId,
            @event.JobsStateChange.Select(jobStateChange => new
            {
                jobStateChange.JobId,
                jobStateChange.OldState,
                jobStateChange.NewState
            }));

        JobListChanged?.Invoke(this, @event);
    }

    public void Dispose()
	{
        _jobsListChangedSubscription?.Dispose();
        _user.PropertyChanged -= OnUserPropertyChanged;
	}
}
