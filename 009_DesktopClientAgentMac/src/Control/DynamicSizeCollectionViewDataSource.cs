/*
 * Feeds a collection view with one section whose items are built from a sequence of models. Each
 * requested item is made with the "ItemCell" identifier, gets the model at its position, and is
 * announced through ItemCreated so a layout can watch its size. If the sequence is an
 * ObservableCollection, any change to it reloads the whole collection view, and Dispose detaches
 * that handler.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DesktopClient.Agent.Mac.Control;

internal class DynamicSizeCollectionViewDataSource<ItemController, ItemDataType>: NSCollectionViewDataSource
    where ItemController: DynamicSizeItemController<ItemDataType>
    where ItemDataType: NSObject, INotifyPropertyChanging, INotifyPropertyChanged
{
    public event EventHandler<ItemController> ItemCreated;

    public DynamicSizeCollectionViewDataSource(NSCollectionView collection, IEnumerable<ItemDataType> data)
    {
        _collectionView = collection;
        _data = data;
        if (data is ObservableCollection<ItemDataType> observableCollection)
        {
            observableCollection.CollectionChanged += OnCollectionChanged;
        }
    }

    private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        _collectionView.ReloadData();
    }

    public override nint GetNumberOfSections(NSCollectionView collectionView) => 1;

    /// <summary>
    /// Count() and ElementAt enumerate the sequence, so a sequence that is not a list or collection
    /// is walked again on each call.
    /// </summary>
    public override nint GetNumberofItems(NSCollectionView collectionView, nint section) => _data.Count();

    public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
    {
        // The cast throws if the item made for the identifier is not an ItemController.
        var item = (ItemController)collectionView.MakeItem(ItemIdentifier, indexPath);
        item.Model = _data.ElementAt((int)indexPath.Item);
        // Subscribers get the item after its Model is set, so it can already report a size.
        ItemCreated?.Invoke(this, item);
        return item;
    }
    
    protected override void Dispose(bool disposing)
    {
        if (_data is ObservableCollection<ItemDataType> observableCollection)
        {
            observableCollection.CollectionChanged -= OnCollectionChanged;
        }

        base.Dispose(disposing);
    }

    #region Private

    /// <summary>
    /// Must match the identifier under which the item class was registered with the collection
    /// view.
    /// </summary>
    const string ItemIdentifier = "ItemCell";
    
    private readonly NSCollectionView _collectionView;
    private readonly IEnumerable<ItemDataType> _data;

    #endregion
}
