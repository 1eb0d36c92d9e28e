/*
 * A job view that reports when its laid-out height really changes. After each layout pass it
 * compares the frame height with the last height it saw. It raises LayoutUpdated only for a new,
 * non-zero height, so listeners can re-measure the containing item.
 */
using System;
using System.Runtime.Versioning;
using AppKit;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;
using Sellerex.Extensions;

namespace DesktopClient.Agent.Mac.Control.CustomViews;

[Register(nameof(JobDetailsView))]
public class JobDetailsView : BaseCustomView<JobModel>
{
    public event EventHandler LayoutUpdated;

    public JobDetailsView(JobModel jobModel) : base(jobModel)
    { }

    public JobDetailsView(NSObjectFlag t) : base(t)
    { }

    public JobDetailsView(CoreGraphics.CGRect frameRect) : base(frameRect)
    { }

    public JobDetailsView(IntPtr handle) : base(handle)
    { }

    public JobDetailsView(ObjCRuntime.NativeHandle handle) : base(handle)
    { }

    private double _lastHeight;

    public override void Layout()
    {
        base.Layout();
        // A zero height, such as before the first real layout, is ignored and does not replace the
        // remembered height.
        if (!((double)Frame.Height).AlmostEqualTo(0))
        {
            // The comparison is approximate. For example, 120.0 then 120.0000001 counts as
            // unchanged and raises no event.
            if (!_lastHeight.AlmostEqualTo(Frame.Height))
            {
                _lastHeight = Frame.Height;
                LayoutUpdated?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    private void ReleaseDesignerOutlets()
    {
    }
}
