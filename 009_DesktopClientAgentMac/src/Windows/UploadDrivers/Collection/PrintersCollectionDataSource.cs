/*
 * Feeds a collection view a single section of printer driver cells. The constructor attaches
 * itself as the collection's data source. Each requested item is a PrinterDriverCell made by the
 * collection and given the driver at that index as its Model.
 */
using System.Collections.Generic;
using System.Linq;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using Foundation;
using ObjCRuntime;
using AppKit;

namespace DesktopClient.Agent.Mac.Windows.UploadDrivers.Collection
{
    internal class PrintersCollectionDataSource : NSCollectionViewDataSource
    {
        private readonly IEnumerable<PrinterDriverViewModel>? _data;
        public NSCollectionView? ParentCollectionView { get; set; }

        public PrintersCollectionDataSource(NSCollectionView collection,
            IEnumerable<PrinterDriverViewModel> printerDrivers, LocalizationsJobDetailsModel localizationsJobDetailsModel)
        {
            ParentCollectionView = collection;
            collection.DataSource = this;

            _data = printerDrivers;
        }

        public override nint GetNumberOfSections(NSCollectionView collectionView) => 1;

        /// <summary>
        /// A null sequence counts as zero items. Otherwise Count() enumerates the sequence on each
        /// call.
        /// </summary>
        public override nint GetNumberofItems(NSCollectionView collectionView, nint section) => _data?.Count() ?? 0;

        public override NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath)
        {
            // The PrinterDriverCell identifier must produce a PrinterDriverItemController, or the
            // as-cast yields null before Model is set.
            var item = collectionView.MakeItem("PrinterDriverCell", indexPath) as PrinterDriverItemController;
            item.Model = _data.ElementAt((int)indexPath.Item);
            return item;
        }
    }
}
