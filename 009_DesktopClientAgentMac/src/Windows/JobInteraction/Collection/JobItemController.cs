/*
 * Controller for one job cell in the job collection view. Setting Model also pushes the job to the
 * details outlet view. Clicking the cell toggles the job's Selected flag and reports it through
 * the collection's CollectionViewDelegate. Layout changes in the details view are re-raised as
 * layout invalidations, so the dynamic-size layout can ask DesiredSize again.
 */
using AppKit;
using DesktopClient.Agent.Mac.Control;
using DesktopClient.Agent.Mac.Control.CustomViews;
using DesktopClient.Agent.Mac.ViewModels;
using Foundation;
using System;

namespace DesktopClient.Agent.Mac.Windows.JobInteraction.Collection
{
    [Register ("JobItemController")]
    internal class JobItemController : DynamicSizeItemController<JobModel>
    {
        #region Constants

        private const int DefaultWidth = 260;

        private const int BaseHeight = 47;

        #endregion

        #region Properties

        public override JobModel Model 
        {
            get => base.Model;
			set 
            {
                base.Model = value;
                JobDetailsView.Model = value;
			}
		}

        public new JobItem View => (JobItem)base.View;

		#endregion

		#region Constructors

		public JobItemController() : base ("JobItem", NSBundle.MainBundle)
        {
	    }

        public JobItemController(ObjCRuntime.NativeHandle handle)
            : base(handle)
        {
        }

        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public JobItemController(NSCoder coder) : base(coder)
        {
        }

		#endregion

        public override CoreGraphics.CGSize DesiredSize()
        {
			// Width follows the details view, falling back to 260 before the outlet exists; height
			// adds 47 to the details height. For example, a details view 300 wide and 120 tall
			// gives 300 by 167.
			return new CoreGraphics.CGSize(JobDetailsView?.Frame.Width ?? DefaultWidth, BaseHeight + (JobDetailsView?.Frame.Height ?? 0));
        }

        public override void MouseUp(NSEvent theEvent)
        {
            base.MouseUp(theEvent);

            // Selection is kept on the model, not in the collection view, and the delegate
            // callback then lets the window's view model recompute its selection state.
            Model.Selected = !Model.Selected;
            (CollectionView.Delegate as CollectionViewDelegate).SelectionChanged();
        }

        public override void ViewDidLoad()
        {
            base.ViewDidLoad();
            // Subscribed only once the view has loaded, because the outlet is not connected before
            // then.
            JobDetailsView.LayoutUpdated += OnJobDetailsViewLayoutUpdated;
        }

        private void OnJobDetailsViewLayoutUpdated(object sender, EventArgs e)
        {
            RaiseLayoutInvalidated();
        }

        void ReleaseDesignerOutlets()
        {
            if (ModelObjectController != null)
            {
                ModelObjectController.Dispose();
                ModelObjectController = null;
            }
            if (JobDetailsView != null)
            {
                JobDetailsView.Dispose();
                JobDetailsView = null;
            }
        }

        [Outlet]
        private JobDetailsView JobDetailsView { get; set; }

		[Outlet]
		private NSObjectController ModelObjectController { get; set; }
	}
}
