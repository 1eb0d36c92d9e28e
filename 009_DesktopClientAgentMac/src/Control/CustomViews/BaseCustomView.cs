/*
 * Base class for AppKit views that hold a model object and build their content from a nib named
 * after the concrete class. Each constructor ends in Initialize. If the view has no subviews yet,
 * Initialize loads that nib with this view as owner and adds every top-level view in it, stretched
 * to fill and resize with this view. Model is exposed as a key-value-observable property so nib
 * bindings can follow it.
 */
using System;
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac.Control.CustomViews;

public abstract class BaseCustomView<ModelClass> : AppKit.NSView where ModelClass : NSObject
{
    private ModelClass _model;

    [ExportExtended("Model")]
    public virtual ModelClass Model
    {
        get => _model;
        set
        {
            // The WillChangeValue/DidChangeValue pair sends key-value observing notifications for
            // "Model", so bindings that observe it refresh when it is reassigned.
            WillChangeValue("Model");
            _model = value;
            DidChangeValue("Model");
        }
    }

    protected BaseCustomView()
    {
        Initialize();
    }

    protected BaseCustomView(ModelClass model)
    {
        // The model is assigned before the nib loads, so bindings made during loading see it at
        // once.
        Model = model;
        Initialize();
    }

    protected BaseCustomView(NSCoder coder) : base(coder)
    {
        Initialize();
    }

    protected BaseCustomView(NSObjectFlag t) : base(t)
    {
        Initialize();
    }

    protected BaseCustomView(CoreGraphics.CGRect frameRect) : base(frameRect)
    {
        Initialize();
    }

    protected BaseCustomView(IntPtr handle) : base(handle)
    {
        Initialize();
    }

    protected BaseCustomView(ObjCRuntime.NativeHandle handle) : base(handle)
    {
        Initialize();
    }

    private void Initialize()
    {
        //Set initially from nib if there are no subviews yet.
        if (Subviews.Length > 0)
        {
            return;
        }
        var className = GetType().Name;
        // The nib name is the runtime type name. For a JobInfoView, for example, it is
        // "JobInfoView". If no such nib exists, the view stays empty.
        if (NSBundle.MainBundle.LoadNibNamed(className, this, out var topLevelObjects))
        {
            foreach (var topLevelObject in topLevelObjects)
            {
                if (topLevelObject is not NSView view)
                {
                    continue;
                }

                AddSubview(view);
                view.Frame = Bounds;
                view.AutoresizingMask = NSViewResizingMask.HeightSizable | NSViewResizingMask.WidthSizable;
            }
        }
    }
}
