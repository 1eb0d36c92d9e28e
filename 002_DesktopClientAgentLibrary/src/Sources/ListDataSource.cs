/*
 * Base for UI-bound lists whose contents are replaced by search results. A subclass fills Data,
 * assigns Searcher and then calls InitializeAsync. InitializeAsync runs the subclass's
 * InitializeDataAsync and only afterwards subscribes to the searcher's results. DoSearch hands
 * arguments to the searcher. Each results event is marshalled to the UI thread, where Data is
 * cleared on null results or replaced otherwise, and DataUpdated is raised.
 */
using DesktopClient.Agent.Library.Collections;
using DesktopClient.Agent.Library.Providers;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.Threading.Tasks;
using System;

namespace DesktopClient.Agent.Library.Sources;

public abstract class ListDataSource<T, SearchArguments>
{
    protected readonly ILogger _logger;
    private readonly IUiThreadProvider _uiThreadProvider;

    public UiRangeObservableCollection<T> Data { get; set; }

    protected ObjectListSearcher<T, SearchArguments> Searcher;


    public event EventHandler DataUpdated;

    protected ListDataSource(
        ILogger logger,
        IUiThreadProvider uiThreadProvider)
    {
        _logger = logger;
        Data = new UiRangeObservableCollection<T>();
        _uiThreadProvider = uiThreadProvider;
    }

    protected ListDataSource(
        ILogger logger,
        IUiThreadProvider uiThreadProvider,
        IEnumerable<T> data)
        : this(logger, uiThreadProvider)
    {
        // Replaces the empty collection that the chained constructor just created.
        Data = new UiRangeObservableCollection<T>(data);
    }

    protected async Task InitializeAsync()
    {
        await InitializeDataAsync();

        Searcher.SearchResultsRetrieved += Searcher_SearchResultsRetrieved;
    }

    /// <summary>
    /// An async void event handler, so exceptions thrown here are not returned to the searcher that
    /// raised the event.
    /// </summary>
    private async void Searcher_SearchResultsRetrieved(object sender, SearchResultsEventArgs<T> e)
    {
        await _uiThreadProvider.InvokeAsync(() =>
        {
            if (e.Results == null)
            {
                Data.Clear();
            }
            else
            {
                Data.ReplaceRange(e.Results);
            }

            DataUpdated?.Invoke(this, EventArgs.Empty);
        });
    }

    protected abstract Task InitializeDataAsync();

    public virtual void DoSearch(SearchArguments searchArguments)
    {
        Searcher.Search(searchArguments);
    }
}
