/*
 * Splits multi-item Replace and Remove notifications into single-item events for listeners that
 * handle only one item per event. All other events, including single-item Replace, pass to the
 * base unchanged.
 */
using System.Collections.Generic;
using System.Collections.Specialized;

namespace DesktopClient.Agent.Library.Collections;

public class UiRangeObservableCollection<T> : RangeObservableCollection<T>
{
    public UiRangeObservableCollection() { }

    public UiRangeObservableCollection(IEnumerable<T> collection)
        : base(collection)
    { }

    public UiRangeObservableCollection(List<T> list)
        : base(list)
    { }

    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        if (e.Action == NotifyCollectionChangedAction.Replace)
        {
            if (e.NewItems.Count > 1 || e.OldItems.Count > 1)
            {
                int j = 0;
                // Walks the longer item list from OldStartingIndex. Matched positions become
                // Replace, extra new items become Add at i, and extra old items become Remove at
                // OldStartingIndex plus the new count. Example: 3 old and 1 new at index 5 gives a
                // Replace at 5, then two Removes at 6.
                for (int i = e.OldStartingIndex; i < e.OldStartingIndex + e.NewItems.Count || i < e.OldStartingIndex + e.OldItems.Count; i++)
                {
                    if(e.NewItems.Count > j && e.OldItems.Count > j)
                    {
                        base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, e.NewItems[j], e.OldItems[j], i));
                    }
                    else if (e.NewItems.Count > j)
                    {
                        base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, e.NewItems[j], i));
                    }
                    else
                    {
                        base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems[j], e.OldStartingIndex + e.NewItems.Count));
                    }
                    j++;
                }
                return;
            }
        }

        if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count > 1)
        {
            // Each item is reported at OldStartingIndex because the previous removal shifts the
            // next item into that slot. A listener's exception is ignored so the remaining items
            // are still raised.
            for(int i=0;i<e.OldItems.Count;i++)
            {
                try
                {
                    base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, e.OldItems[i], e.OldStartingIndex));
                }
                catch{ }
            }
            return;
        }
        base.OnCollectionChanged(e);
    }
}
