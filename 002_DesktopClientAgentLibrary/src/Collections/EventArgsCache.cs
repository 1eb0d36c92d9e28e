/*
 * Shared, preallocated event-argument instances for collection change notifications, so a
 * collection raising "Count", "Item[]" or a reset notification can reuse one object instead of
 * allocating on every change.
 */
using System.Collections.Specialized ;
using System.ComponentModel ;

namespace DesktopClient.Agent.Library.Collections
{
    internal static class EventArgsCache
    {
        #region Static and Constant Fields

        internal static readonly PropertyChangedEventArgs CountPropertyChanged =
            new PropertyChangedEventArgs("Count") ;

        /// <summary>
        /// "Item[]" is the property name data-binding listeners use to refresh all indexer-based
        /// bindings at once.
        /// </summary>
        internal static readonly PropertyChangedEventArgs IndexerPropertyChanged =
            new PropertyChangedEventArgs("Item[]") ;

        internal static readonly NotifyCollectionChangedEventArgs ResetCollectionChanged =
            new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset) ;

        #endregion
    }
}
