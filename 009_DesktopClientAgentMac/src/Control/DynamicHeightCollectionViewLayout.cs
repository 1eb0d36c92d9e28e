/*
 * Lays out the items of a collection view's first section as one vertical column of full-width
 * rows, each as tall as its item controller asks for. The data source's ItemCreated event hooks
 * each new item controller, so creating it, and each later LayoutInvalidated event it raises,
 * invalidates this layout. PrepareLayout then rebuilds the cached attributes from scratch,
 * stacking frames top to bottom with a fixed gap. It also stores the total height for
 * CollectionViewContentSize and raises DynamicHeightChanged. Lookups by rect or index path are
 * answered only from that cache, so they reflect the last PrepareLayout.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using System;
using System.ComponentModel;

// ReSharper disable once CheckNamespace
namespace DesktopClient.Agent.Mac.Control;

internal class DynamicHeightCollectionViewLayout<ItemController, ItemDataType>: NSCollectionViewLayout
    where ItemController: DynamicSizeItemController<ItemDataType>
    where ItemDataType: NSObject, INotifyPropertyChanging, INotifyPropertyChanged
{
    /// <summary>
    /// Through this subscription the data source's event holds a reference to this layout, so every
    /// item the data source builds can request a relayout.
    /// </summary>
    public DynamicHeightCollectionViewLayout(DynamicSizeCollectionViewDataSource<ItemController, ItemDataType> dataSource, 
        CGSize defaultItemSize) : base()
    {
        // invalidates the layout on each item request.
        dataSource.ItemCreated += OnItemCreated;
        
        _defaultItemSize = defaultItemSize;
    }

    /// <summary>
    /// The new item has no measured size yet when it is created, so the layout is invalidated now
    /// and again whenever the controller reports its own size change.
    /// </summary>
    private void OnItemCreated(object sender, ItemController e)
    {
        e.LayoutInvalidated += (o, s) => InvalidateLayout();
        InvalidateLayout();
    }

    #region Constructors
    // This constructor is used when using the instance from a NIB to do initial setup.
	public DynamicHeightCollectionViewLayout(NSCoder coder) : base (coder)
	{

	}

    /// <summary>
    /// Initializes a new instance of <see cref="DynamicHeightCollectionViewLayout{ItemController, ItemDataType}"/>
    /// </summary>
    protected DynamicHeightCollectionViewLayout(NSObjectFlag notificationFlag) : base (notificationFlag)
	{

	}

    /// <summary>
    /// The handle constructor is required for any subclass that adds a constructor.
    /// </summary>
    protected internal DynamicHeightCollectionViewLayout(ObjCRuntime.NativeHandle handle) : base (handle)
	{
		// Note: this .ctor should not contain any initialization logic.
	}
	#endregion

    public override void PrepareLayout()
    {
        base.PrepareLayout();
        // The cache is cleared before anything else, so removed items leave no stale frames. When
        // CollectionView is null the cache stays empty and _contentHeight keeps its previous
        // value.
        _cache.RemoveAllObjects();

        double contentHeight = 0;
        var collection = CollectionView;
        if (collection == null)
        {
            return;
        }

        nfloat collectionWidth = collection.Bounds.Width;
        nfloat itemWidth = collectionWidth - ItemLeftPadding;
        nfloat currentOrigin = 0;
        // Only section 0 is laid out; items in any other section get no attributes.
        int section = 0;
        
        var numberOfItems = collection.GetNumberOfItems(section);
        for (int index = 0; index < numberOfItems; index++)
        {
            var indexPath = NSIndexPath.FromItemSection(index, section);
            NSCollectionViewLayoutAttributes layoutAttributes = 
                NSCollectionViewLayoutAttributes.CreateForItem(indexPath);

            // The height comes from the item's DesiredSize, or from the default size when the
            // collection view has no item of this controller type for the path.
            nfloat currentItemHeight = CalculateDynamicHeight(indexPath).Height;

            layoutAttributes.Frame = new CGRect(ItemLeftPadding, currentOrigin, itemWidth, currentItemHeight);
            _cache.Add(layoutAttributes);
            // Example: items 40, 50 and 30 high get origins 0, 46 and 102, and the content height
            // is 40+6+50+6+30 = 132. The gap is counted only between items, not after the last
            // one.
            currentOrigin += currentItemHeight + ItemGap;
            contentHeight += currentItemHeight;
            
            if (index != numberOfItems - 1)
            {
                contentHeight += ItemGap;
            }
        }

        // The total passes through float, so the stored and reported height has single precision
        // only.
        _contentHeight = (nfloat)(float)contentHeight;
        DynamicHeightChanged?.Invoke(this, (nfloat)(float)contentHeight);
    }

    /// <summary>
    /// The width follows the current bounds; the height is the last computed total, which is 0
    /// before the first pass.
    /// </summary>
    public override CGSize CollectionViewContentSize 
        => new(CollectionView?.Bounds.Width ?? 0, _contentHeight);

    /// <summary>
    /// Linear scan of the cache; only frames that intersect the requested rect are returned.
    /// </summary>
    public override NSCollectionViewLayoutAttributes[] GetLayoutAttributesForElements(CGRect rect)
    {
        NSMutableArray<NSCollectionViewLayoutAttributes> retVal = new();
        foreach (var attribute in _cache)
        {
            if (rect.IntersectsWith(attribute.Frame))
            {
                retVal.Add(attribute);
            }
        }
        
        return NSArray.FromArray<NSCollectionViewLayoutAttributes>(retVal);
    }

    /// <summary>
    /// Returns null for an index path not in the cache, such as before the first PrepareLayout or
    /// outside section 0.
    /// </summary>
    public override NSCollectionViewLayoutAttributes GetLayoutAttributesForItem(NSIndexPath indexPath)
    {
        foreach (var attribute in _cache)
        {
            if (attribute.IndexPath.Equals(indexPath))
            {
                return attribute;
            }
        }
        return null;
    }

    private CGSize CalculateDynamicHeight(NSIndexPath indexPath)
    {
        var item = CollectionView.GetItem(indexPath) as ItemController;
        if (item is null)
        {
            return _defaultItemSize;
        }

        return item.DesiredSize();
    }

    /// <summary>
    /// Returning true makes every bounds change, scrolling included, rebuild the layout, which
    /// keeps item widths matched to the current width.
    /// </summary>
    public override bool ShouldInvalidateLayout(CGRect newBounds)
    {
        return true;
    }
    
    #region Fields

    /// <summary>
    /// Receives the total content height at the end of each PrepareLayout that found a collection
    /// view.
    /// </summary>
    public EventHandler<nfloat> DynamicHeightChanged;
    private CGSize _defaultItemSize;
    private nfloat _contentHeight = 0;
    /// <summary>
    /// The vertical gap in points between consecutive items.
    /// </summary>
    private const int ItemGap = 6;
    private const int ItemLeftPadding = 0;
    private readonly NSMutableArray<NSCollectionViewLayoutAttributes> _cache = new();
    #endregion
}
