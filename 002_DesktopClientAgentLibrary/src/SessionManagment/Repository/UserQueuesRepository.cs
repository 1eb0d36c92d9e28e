/*
 * Supplies the user's queues by passing the server's queue fetch to the base repository, along
 * with the print server messaging client. Two triggers schedule a refresh: a base request via
 * OnQueuesRefreshNeeded, or a projects change announced over the local IPC channel. Both go
 * through the same random delayed executor, with OnDelayedExecutorElapsed as its callback. Dispose
 * drops the IPC subscription before the base cleanup.
 */
using DesktopClient.Ipc.Client.Messaging;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.Repository;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Services;
using Microsoft.Extensions.Logging;
using System;
using Sellerex.Async;

namespace DesktopClient.Agent.Library.SessionManagment.Repository
{
    internal class UserQueuesRepository : BaseQueuesRepository, IUserQueuesRepository
    {
        private readonly IDisposable _serverConfigurationChanged;
        private readonly ILogger<UserQueuesRepository> _logger;
        private readonly RandomDelayedExecutor _updateQueueRandomDelayedExecutor;

        public UserQueuesRepository(
            ILogger<UserQueuesRepository> logger,
            ILogger<BaseQueuesRepository> baseLogger,
            RestClientApiV3PrintServer restApiPrintServer,
            SubscriberProxy<IPrintServerMessagingClient> printServerMessagingClient,
            ILocalSubscriberProxy ipcEvents,
            RandomDelayedExecutorFactory randomDelayedExecutorFactory)
            : base(baseLogger, restApiPrintServer.GetQueues, printServerMessagingClient)
        {
            _logger = logger;
            // The executor is named after this type and invokes OnDelayedExecutorElapsed when its
            // timer elapses.
            _updateQueueRandomDelayedExecutor = randomDelayedExecutorFactory.Create(nameof(UserQueuesRepository), OnDelayedExecutorElapsed);
            _serverConfigurationChanged = ipcEvents.Subscribe<ServerConfigChanged>(OnServerConfigChanged);
        }

        private void OnServerConfigChanged(ServerConfigChanged e)
        {
            if (e.ProjectsChanged)
            { // projects changed to enabled/disabled, admin restrictions need to be refresh
                _logger.LogInformation("Projects settings changed. Updating user queues.");
                _updateQueueRandomDelayedExecutor.StartTimerExecution();
            }
        }

        protected override void OnQueuesRefreshNeeded()
        {
            _updateQueueRandomDelayedExecutor.StartTimerExecution();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribing first stops configuration events from scheduling new refreshes while
            // the base repository is being torn down.
            _serverConfigurationChanged.Dispose();
            base.Dispose(disposing);
        }
    }
}
