/*
 * Debounces search requests and runs them one at a time. Search stores the latest arguments and
 * restarts a 200 ms one-shot timer. When the timer fires, the handler claims the in-progress flag
 * and loops: it takes and clears the pending item under _syncRoot, awaits the search function, and
 * raises SearchResultsRetrieved. A request made while a search is running replaces the pending
 * item, so only the newest arguments run next and older unrun ones are dropped. A failed search
 * raises the event with null results.
 */
using Microsoft.Extensions.Logging;
using System.Timers;
using Timer = System.Timers.Timer;

namespace DesktopClient.Agent.Library;

/// <summary>
/// Класс для постоянного получения списка обьектов с поисковой строкой.
/// </summary>
/// <typeparam name="OutputType">Тип данных объекта списка.</typeparam>
/// <typeparam name="SearchArguments">Тип данных аргументов поиска.</typeparam>
public class ObjectListSearcher<OutputType, SearchArguments> : ObjectListSearcherBase, IDisposable
{
     /// <summary>
    /// Вызывется когда длиннополлинг запрос вернул результат.
    /// </summary>
    public event EventHandler<SearchResultsEventArgs<OutputType>> SearchResultsRetrieved;
    private readonly ILogger _logger;

    /// <summary>
    /// Функция поиска.
    /// </summary>
    /// <typeparam name="TResult">Тип данных выводимых обьектов.</typeparam>
    /// <param name="limit">Максимальное количество объектов.</param>
    /// <param name="searchArguments">Аргументы поиска.</param>
    /// <returns>Список найденных объектов.</returns>
    public delegate Task<List<TResult>> SearchFunction<TResult>(int limit, SearchArguments searchArguments);

    private readonly SearchFunction<OutputType> _getSearchFunction;
    /// <summary>
    /// With AutoReset false the timer fires once per Start. The Stop/Start in Search restarts the
    /// delay, so a burst of calls produces a single Elapsed.
    /// </summary>
    private readonly Timer searchTimeout = new Timer { Interval = 200, AutoReset = false };

    private readonly object _syncRoot = new();
    /// <summary>
    /// Set while a handler is draining requests. A later Elapsed that sees it set returns at once
    /// and leaves the new item to the running loop.
    /// </summary>
    private bool _isSearchInProgress;
    /// <summary>
    /// Holds only the newest request that has not yet run. Null means nothing is pending.
    /// </summary>
    private SearchItem<SearchArguments> _searchItem;

    /// <summary>
    /// Конструктор класса.
    /// </summary>
    public ObjectListSearcher(ILogger logger, SearchFunction<OutputType> getSearchFunction)
    {
        _logger = logger;

        searchTimeout.Elapsed += SearchTimeout_Elapsed;

        _getSearchFunction = getSearchFunction;
    }

    private async void SearchTimeout_Elapsed(object sender, ElapsedEventArgs e)
    {
        lock (_syncRoot)
        {
            if (_isSearchInProgress)
            {
                return;
            }

            _isSearchInProgress = true;
        }

        // Repeats for as long as new requests arrived during the previous await.
        while (true)
        {
            SearchItem<SearchArguments> currentItem;
            lock (_syncRoot)
            {
                if (_searchItem is null)
                {
                    // The flag is cleared inside the same lock that finds the slot empty. A later
                    // Search then either gets picked up by this loop or starts a fresh handler
                    // when the timer fires.
                    _isSearchInProgress = false;
                    break;
                }

                currentItem = _searchItem;
                _searchItem = null;
            }

            try
            {
                var objects = await _getSearchFunction(s_globalListLimit, currentItem.SearchArguments);
                SearchResultsRetrieved?.Invoke(this, new SearchResultsEventArgs<OutputType>(objects));
            }
            catch (HttpRequestException httpRequestException)
            {
                // HttpRequestException is logged by message only, while other exceptions are
                // logged in full. Both paths send null so subscribers can tell a failure from an
                // empty list.
                _logger.LogError("Error while searching. | Error={Message}", httpRequestException.Message);
                SearchResultsRetrieved?.Invoke(this, new SearchResultsEventArgs<OutputType>(null));
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error while searching.");
                SearchResultsRetrieved?.Invoke(this, new SearchResultsEventArgs<OutputType>(null));
            }
        }
    }

    /// <summary>
    /// Запускает поиск.
    /// </summary>
    /// <param name="searchArguments">Аргументы поиска.</param>
    public void Search(SearchArguments searchArguments)
    {
        lock (_syncRoot)
        {
            // Overwrites any pending arguments that have not run yet.
            _searchItem = new SearchItem<SearchArguments>(searchArguments);

            searchTimeout.Stop();
            searchTimeout.Start();
        }
    }

    #region IDispose

    private bool _disposedValue;

    /// <summary>
    /// The _disposedValue check makes repeated Dispose calls no-ops.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposedValue)
        {
            if (disposing)
            {
                searchTimeout?.Dispose();
            }

            _disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
