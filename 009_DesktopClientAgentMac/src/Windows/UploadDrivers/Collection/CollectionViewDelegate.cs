/*
 * Relays collection-view selection to the capture-drivers window. It toggles the Active highlight
 * on driver items and passes the selected item's view model to the callback.
 */
using AppKit;
using CoreGraphics;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;

namespace DesktopClient.Agent.Mac.Windows.UploadDrivers.Collection;

class CollectionViewDelegate : NSCollectionViewDelegateFlowLayout
{
    private readonly Action<PrinterDriverViewModel> _onItemSelected;

    public CollectionViewDelegate(Action<PrinterDriverViewModel> onSelectionChanged)
    {
        _onItemSelected = onSelectionChanged;
    }

    // sets highlight
    public override void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths)
    {
        // Only the first index path is handled; the type test skips anything that is not a driver
        // item.
        if (collectionView.GetItem((NSIndexPath)indexPaths.First()) is PrinterDriverItemController item)
            item.Active = false;
    }

    // sets highlight
    public override void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths)
    {
        var item = ((PrinterDriverItemController)(collectionView.GetItem((NSIndexPath)indexPaths.First())!));
        item.Active = true;
        _onItemSelected.Invoke(item.Model);
    }
}
