/*
 * A job view whose nib holds a nested JobDetailsView outlet that must show the same JobModel. The
 * Model setter forwards the value to the outlet when it exists. ViewDidMoveToWindow copies it
 * again in case the model was set before the outlet was connected. AwakeFromNib takes the outlet
 * from a nested JobInfoView when this instance's own outlet is not connected.
 */
using System;
using System.Linq;
using AppKit;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;

namespace DesktopClient.Agent.Mac.Control.CustomViews;

[Register(nameof(JobInfoView))]
public class JobInfoView : BaseCustomView<JobModel>
{
    public JobInfoView() : base()
    { }

    public JobInfoView(JobModel model) : base(model)
    { }

    public JobInfoView(NSObjectFlag t) : base(t)
    { }

    public JobInfoView(CoreGraphics.CGRect frameRect) : base(frameRect)
    { }

    public JobInfoView(IntPtr handle) : base(handle)
    { }

    public JobInfoView(ObjCRuntime.NativeHandle handle) : base(handle)
    { }

    [ExportExtended("Model")]
    public override JobModel Model
    {
        get => base.Model;
        set
        {
            base.Model = value;
            // The outlet is null until the nib has connected it, so an early assignment is only
            // stored and is passed on later in ViewDidMoveToWindow.
            if(JobDetailsView != null)
            {
                JobDetailsView.Model = value;
            }
        }
    }

    [Outlet]
    private JobDetailsView JobDetailsView { get; set; }

    public override void ViewDidMoveToWindow()
    {
        base.ViewDidMoveToWindow();
        // Copies the model only when it differs, which avoids a second key-value notification on
        // the details view.
        if(JobDetailsView != null && JobDetailsView.Model != Model)
        {
            JobDetailsView.Model = Model;
        }
    }

    public override void AwakeFromNib()
    {
        base.AwakeFromNib();
        // When the nib content added by the base class is itself a JobInfoView, that inner
        // instance holds the connected outlet. It is the last subview added, so its details view
        // is used here.
        if (JobDetailsView == null && Subviews.LastOrDefault() is JobInfoView subview)
        {
            JobDetailsView = subview.JobDetailsView;
        }
    }

    private void ReleaseDesignerOutlets()
    {
        if (JobDetailsView != null)
        {
            JobDetailsView.Dispose();
            JobDetailsView = null;
        }
    }
}
