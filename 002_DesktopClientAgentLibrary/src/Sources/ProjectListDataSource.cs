/*
 * Project list whose searches go through an injected searcher driven by ProjectSearchArguments.
 * CreateAsync builds the instance and awaits InitializeAsync, which then subscribes to search
 * results. InitializeDataAsync returns at once when Data is already set. Otherwise, with projects
 * enabled, it requests up to 100 projects from the server; a failure is logged as a warning and
 * leaves an empty list. With projects disabled, the list simply starts empty.
 */
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;
using DesktopClient.Agent.Library.Collections;

namespace DesktopClient.Agent.Library.Sources;

/// <summary>
/// Search text together with how to match it and which project property to compare.
/// </summary>
public record ProjectSearchArguments(string Text, SearchMode SearchMode, SearchProperty SearchProperty);
public class ProjectListDataSource : ListDataSource<Project, ProjectSearchArguments>
{
    private readonly RestClientApiV3PrintServer _restApiClient;
    private readonly bool _projectsEnabled;

    public ProjectListDataSource(
        ILogger logger,
        IUiThreadProvider uiThreadProvider,
        ObjectListSearcher<Project, ProjectSearchArguments> searcher,
        RestClientApiV3PrintServer restApiClient,
        bool projectsEnabled,
        List<Project> projects = null)
        : base(logger, uiThreadProvider, projects)
    {
        _restApiClient = restApiClient;
        _projectsEnabled = projectsEnabled;
        Searcher = searcher;
    }

    /// <summary>
    /// The constructor alone does not subscribe to search results; this factory completes that
    /// step.
    /// </summary>
    public static async Task<ProjectListDataSource> CreateAsync(
        ILogger logger,
        IUiThreadProvider uiThreadProvider,
        ObjectListSearcher<Project, ProjectSearchArguments> searcher,
        RestClientApiV3PrintServer restApiClient,
        bool projectsEnabled,
        List<Project> projects = null)
    {
        var ret = new ProjectListDataSource(logger, uiThreadProvider, searcher, restApiClient, projectsEnabled, projects);
        await ret.InitializeAsync();

        return ret;
    }

    protected override async Task InitializeDataAsync()
    {
        if (Data != null)
        {
            return;
        }

        if (_projectsEnabled)
        {
            try
            {
                // top: 100 caps this initial load at 100 projects.
                var projects = await _restApiClient.GetProjectsCollection(top: 100);
                Data = new UiRangeObservableCollection<Project>(projects.Projects);
            }
            catch (Exception ex)
            {
                _logger.LogWarning("Failed to load projects. | Error={Message}", ex.Message);
                Data = new UiRangeObservableCollection<Project>();
            }
        }
        else
        {
            Data = new UiRangeObservableCollection<Project>();
        }
    }
}
