using System.Collections.Generic;

namespace DesktopClient.Agent.Library
{
    /// <summary>
    /// Payload for a scan that found zero or more items.
    /// </summary>
    /// <typeparam name="T">Scan items.</typeparam>
    public class SearchResultsEventArgs<T> : System.EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SearchResultsEventArgs{T}"/> class.
        /// </summary>
        /// <param name="Results">Found items, if any.</param>
        public SearchResultsEventArgs(List<T>? Results = null)
        {
            // The list is stored as given and not copied. Null means no list was supplied, and
            // later changes to the caller's list show here.
            this.Results = Results;
        }

        /// <summary>
        /// Gets a list of found items, if any.
        /// </summary>
        public List<T>? Results { get; }
    }
}
