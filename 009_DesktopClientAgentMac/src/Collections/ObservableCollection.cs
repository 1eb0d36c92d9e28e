/*
 * Keeps a derived observable list in step with a source observable list. Each source item is
 * turned into a derived item by the factory. The constructor fills the list from the source's
 * current items and then listens to the source's CollectionChanged events. The handler replays
 * adds, removes, replaces, moves and resets on the derived list. A dictionary from source item to
 * derived item connects the two lists, so a remove or replace can find the derived item that
 * belongs to a source item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using DesktopClient.Agent.Library.ViewModels;

namespace DesktopClient.Agent.Mac.Collections;

/// <summary>
/// Collection with dynamic items layout based on the original source dataSource.
/// </summary>
/// <typeparam name="BaseType">Source dataSource odel</typeparam>
/// <typeparam name="Type">Custom dataSource model based on the source model</typeparam>
public class ObservableCollection<BaseType, Type> : ObservableCollection<Type>
{
    private readonly Func<BaseType, Type> _ctorFactory;
    private readonly ObservableCollection<BaseType> _originalDataSource;

    /// <summary>
    /// Maps each source item to its derived item. Removals and replacements rely on it. Source
    /// items must be distinct keys, because adding the same item twice throws.
    /// </summary>
    private readonly Dictionary<BaseType, Type> _original2NewDictionary = new();

    public ObservableCollection(ObservableCollection<BaseType> originalDataSource, Func<BaseType, Type> ctorFactory)
    {
        _ctorFactory = ctorFactory;
        _originalDataSource = originalDataSource;
        // The handler is attached before the initial fill. Source events are expected on the same
        // thread that builds this object.
        _originalDataSource.CollectionChanged += OnCollectionChanged;
        foreach (var item in originalDataSource)
        {
            AddInternally(item);
        }
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            case NotifyCollectionChangedAction.Add:
                foreach (BaseType baseModel in e.NewItems)
                {
                    AddInternally(baseModel);
                }
                break;
            case NotifyCollectionChangedAction.Remove:
                foreach (BaseType baseModel in e.OldItems)
                {
                    RemoveInternally(baseModel);
                }
                break;
            case NotifyCollectionChangedAction.Replace:
                // Only replacements where the old and new item counts match are handled. Any other
                // Replace event leaves the derived list unchanged.
                if (e.OldItems.Count == e.NewItems.Count)
                {
                    //Replace needs to lookup original and replace it with a new one.
                    for (var i = 0; i < e.OldItems.Count; i++)
                    {
                        var oldItem = (BaseType)e.OldItems[i];
                        var newItem = (BaseType)e.NewItems[i];

                        // Throws KeyNotFoundException if the old source item was never mapped.
                        var oldReplacement = _original2NewDictionary[oldItem];
                        var newReplacement = _ctorFactory(newItem);
                        //At this point it should not use Remove/Insert, always change the target in place.
                        var index = IndexOf(oldReplacement);
                        this[index] = newReplacement;
                        _original2NewDictionary.Remove(oldItem);
                        _original2NewDictionary[newItem] = newReplacement;
                    }
                }
                break;
            case NotifyCollectionChangedAction.Move:
                // Only single-item moves are applied. The source indexes are used directly on this
                // list, so the two lists must share the same order and length.
                if (e.OldItems.Count == 1)
                {
                    var modelToMove = this[e.OldStartingIndex];
                    RemoveAt(e.OldStartingIndex);
                    Insert(e.NewStartingIndex, modelToMove);
                }
                break;
            // A Reset carries no item lists, so everything is rebuilt from the source's current
            // contents. The map is cleared before rebuilding so AddInternally does not hit
            // duplicate keys.
            case NotifyCollectionChangedAction.Reset:
                Clear();
                _original2NewDictionary.Clear();
                foreach (var item in _originalDataSource)
                {
                    AddInternally(item);
                }
                break;
            // Reached only for a value outside the five defined collection actions.
            default:
                throw new NotSupportedException($"Unsupported action: {e.Action}");
        }
     }

    private void AddInternally(BaseType baseModel)
    {
        var newModel = _ctorFactory(baseModel);
        // Added to the map before the list, so handlers for this list's CollectionChanged event
        // can already find the mapping.
        _original2NewDictionary.Add(baseModel, newModel);
        Add(newModel);
    }

    private void RemoveInternally(BaseType baseModel)
    {
        // Source items that are not mapped are ignored, so removing one twice does nothing.
        if (_original2NewDictionary.TryGetValue(baseModel, out var ourModel))
        {
            _original2NewDictionary.Remove(baseModel);
            Remove(ourModel);
        }
    }
}
