/*
 * Holds the user's project list and refreshes it from the server. A refresh runs when UpdateAsync
 * is called, or in the background whenever the server configuration reports that projects changed.
 * When projects are disabled on the server the list becomes empty. Otherwise the list is replaced
 * with the fetched collection. Access to the list goes through a lock, and Projects stays null
 * until the first update completes. Dispose detaches the configuration handler so the repository
 * stops refreshing.
 */
using DesktopClient.Agent.Library.Services;
using DesktopClient.Shared.Models.IpcEvents;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using JetBrains.Annotations;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.SessionManagment.Repository
{
    /// <summary>
    /// Repository who makes sure the projects list is always updated with the server
    /// </summary>
    internal class UserProjectsRepository : IUserProjectsRepository, IDisposable
    {
        private readonly ILogger _logger;

        private readonly ServerConfigService _serverConfigService;
        private readonly RestClientApiV3PrintServer _restApiPrintServer;

        private List<Project> _projects;
        /// <summary>
        /// Guards _projects. The lock is reentrant for the same thread, so UpdateAsync can hold it
        /// while also going through the Projects setter.
        /// </summary>
        private readonly object _lock = new();

        [PublicAPI]
        public List<Project> Projects
        {
            get
            {
                lock (_lock)
                {
                    // Returns the shared list itself, so callers see a later replacement only by
                    // reading the property again.
                    return _projects;
                }
            }
            set
            {
                lock (_lock)
                {
                    _projects = value;
                }
            }
        }

        public UserProjectsRepository(
            ILogger<UserProjectsRepository> logger,
            ServerConfigService serverConfigService,
            RestClientApiV3PrintServer restApiPrintServer
        )
        {
            _logger = logger;

            _serverConfigService = serverConfigService;
            _restApiPrintServer = restApiPrintServer;

            _serverConfigService.ServerConfigChanged += OnServerConfigChanged;
        }

        private void OnServerConfigChanged(object sender, ServerConfigChanged serverConfigChanged)
        {
            if (serverConfigChanged.ProjectsChanged)
            {
                _logger.LogDebug("Refreshing user projects after enabling/disabling projects on the server...");
                // The refresh is started without awaiting, so the configuration event returns at
                // once. Any failure inside UpdateAsync is not observed here.
                Task.Run(() => UpdateAsync());
            }
        }

        public async Task UpdateAsync(CancellationToken ct = default)
        {
            // The enabled flag is read once at the start, so a configuration change during the
            // fetch is handled by the next refresh it triggers.
            var serverConfig = _serverConfigService.ServerConfig;
            _logger.LogDebug("Updating user projects... | ProjectsEnabled={ProjectsEnabled}", serverConfig.Projects.Enabled);

            if (serverConfig.Projects.Enabled)
            {
                var projectsCollection = await _restApiPrintServer
                    .GetProjectsCollection(maxPageSize: 100, ct: ct);

                lock (_lock)
                {
                    Projects = projectsCollection.Projects;
                }
            }
            else
            {
                lock (_lock)
                {
                    Projects = new List<Project>();
                }
            }
        }

        #region IDisposable Support

        private bool disposedValue;

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls detach the handler only once.
            if (!disposedValue)
            {
                if (disposing)
                {
                    _serverConfigService.ServerConfigChanged -= OnServerConfigChanged;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion IDisposable Support
    }
}
