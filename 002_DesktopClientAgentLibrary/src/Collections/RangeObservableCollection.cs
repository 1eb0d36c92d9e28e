using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace DesktopClient.Agent.Library.Collections;

/// <summary>
/// An observable collection whose whole content can be replaced with one change event instead of
/// one event per item.
/// </summary>
public class RangeObservableCollection<T> : ObservableCollection<T>
{
    public RangeObservableCollection() { }

    public RangeObservableCollection(IEnumerable<T> collection)
        : base(collection)
    { }

    public RangeObservableCollection(List<T> list)
        : base(list)
    { }

    /// <summary>
    /// Raises a single Replace of the old items by the new ones at index 0, or a Reset when either
    /// side is empty.
    /// </summary>
    public void ReplaceRange(IEnumerable<T> collection)
    {
        CheckReentrancy();

        var oldItems = Items.ToList();
        var newItems = collection.ToList();

        Items.Clear();
        foreach (var item in newItems)
        {
            Items.Add(item);
        }

        if (oldItems.Count == 0 && newItems.Count == 0)
            return;

        if (oldItems.Count != newItems.Count)
        {
            OnPropertyChanged(EventArgsCache.CountPropertyChanged);
        }
        OnPropertyChanged(EventArgsCache.IndexerPropertyChanged);
        OnCollectionChanged(oldItems.Count == 0 || newItems.Count == 0
            ? EventArgsCache.ResetCollectionChanged
            : new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItems, oldItems, 0));
    }
}
