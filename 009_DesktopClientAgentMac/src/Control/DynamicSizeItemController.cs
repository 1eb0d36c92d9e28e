/*
 * Base controller for collection view items whose size depends on their model. Setting Model moves
 * the PropertyChanged subscription from the old model to the new one. Every property change of the
 * model raises LayoutInvalidated, so the owner can ask DesiredSize again and re-lay the item.
 * Subclasses can also raise the event themselves. Dispose removes the subscription from the
 * current model.
 */
using System;
using System.ComponentModel;
using System.Runtime.Versioning;
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac.Control;

internal abstract class DynamicSizeItemController<ItemDataType> : NSCollectionViewItem
    where ItemDataType : NSObject, INotifyPropertyChanged, INotifyPropertyChanging
{
    /// <summary>
    /// Raised for every property change of the current model, whichever property changed.
    /// </summary>
    public event EventHandler LayoutInvalidated;
    private ItemDataType _model;

    protected DynamicSizeItemController() :
        base() { }

    protected DynamicSizeItemController(NSCoder coder) :
        base(coder)
    { }

    protected DynamicSizeItemController(NSObjectFlag t) :
        base(t)
    { }

    private protected DynamicSizeItemController(ObjCRuntime.NativeHandle handle) :
        base(handle)
    { }

    protected DynamicSizeItemController(string nibNameOrNull, NSBundle nibBundleOrNull) :
        base(nibNameOrNull, nibBundleOrNull)
    { }

    [ExportExtended("Model")]
    public virtual ItemDataType Model
    {
        get => _model;
        set
        {
            //Gets called whenever the model value changes.
            //Need to unsubscribe from the old model first and subscribe to the new one after the value has changed.
            if (_model is not null)
            {
                _model.PropertyChanged -= OnModelPropertyChanged;
            }
            // The key-value notifications bracket the change so bindings to "Model" see the new
            // value. The subscription to the new model is made before DidChangeValue, so changes
            // raised from there are also caught.
            WillChangeValue("Model");
            _model = value;
            if (_model is not null)
            {
                _model.PropertyChanged += OnModelPropertyChanged;
            }
            DidChangeValue("Model");
        }
    }

    /// <summary>
    /// Size the item wants for its current model. Subclasses compute it, and the owner is expected
    /// to call it after LayoutInvalidated.
    /// </summary>
    public abstract CoreGraphics.CGSize DesiredSize();

    private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        RaiseLayoutInvalidated();
    }

    /// <summary>
    /// Raises the <see cref="LayoutInvalidated"/> event.
    /// </summary>
    protected void RaiseLayoutInvalidated()
    {
        LayoutInvalidated?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        // Only the current model is detached. Earlier models were already detached in the setter.
        if (Model is not null)
        {
            Model.PropertyChanged -= OnModelPropertyChanged;
        }
        base.Dispose(disposing);
    }
}
