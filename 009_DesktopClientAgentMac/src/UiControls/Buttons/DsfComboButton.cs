/*
 * Provides a push button with two looks. The split look has an action segment plus a narrow arrow
 * segment that pops up the menu; the unified look is a single button that carries the menu as its
 * delayed menu. The control holds one child, an NSSegmentedControl or a DelayedMenuButton, and
 * Rebuild replaces it whenever Style or ControlSize changes, keeping Title and Image across the
 * swap. Property setters forward their values to whichever child exists, and clicks on the action
 * part go through PerformAction to the control's Target and Action. Window main-status events
 * redraw the arrow so its color follows focus.
 */
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using System;
using System.Linq;
using AppKit;

namespace DesktopClient.Agent.Mac.UiControls.Buttons
{
    [Register("DSFComboButton")]
    public class DsfComboButton : NSControl
    {
        /// <summary>
        /// After a Rebuild one of segmented and unified is set and the other is null, which is why
        /// every setter checks both.
        /// </summary>
        private NSSegmentedControl? segmented;
        private DelayedMenuButton? unified;
        /// <summary>
        /// Backing int for Style; its default of 0 is Split, so a new control starts in the split
        /// look.
        /// </summary>
        private int style;
        private NSImageScaling imageScaling;
        /// <summary>
        /// The window whose main-status events are subscribed, kept so the handlers can be detached
        /// when the view moves or is disposed.
        /// </summary>
        private NSWindow? _window;
        private NSTextAlignment textAlignment = NSTextAlignment.Center;

        public DsfComboButton()
        {
            Initialize();
        }

        public DsfComboButton(nint handle) : base(handle)
        {
            Initialize();
        }

        public DsfComboButton(NSCoder coder) : base(coder)
        {
            Initialize();
        }

        [Export("Title")]
        public string Title
        {
            get
            {
                // Reads from the live child, so after Rebuild the title survives only because
                // Rebuild saves Title before the old child is discarded and sets it on the new
                // child.
                return this.segmented?.GetLabel(0) ?? this.unified?.Title ?? string.Empty;
            }

            set
            {
                this.segmented?.SetLabel(value, 0);

                if (this.unified != null)
                {
                    this.unified.Title = value;
                    this.unified.Image = this.Image;
                    // An empty title shows the image alone; otherwise a missing image gives text
                    // only, and a present image is placed before the text.
                    this.unified.ImagePosition = string.IsNullOrEmpty(this.unified.Title) ? NSCellImagePosition.ImageOnly : this.unified.Image == null ? NSCellImagePosition.NoImage : NSCellImagePosition.ImageLeading;
                }

                this.InvalidateIntrinsicContentSize();
            }
        }

        [Export("Image")]
        public NSImage? Image
        {
            get
            {
                return this.segmented?.GetImage(0) ?? this.unified?.Image;
            }

            set
            {
                this.segmented?.SetImage(value, 0);

                if (this.unified != null)
                {
                    this.unified.Image = value;
                    if (string.IsNullOrEmpty(this.unified.Title))
                    {
                        this.unified.ImagePosition = NSCellImagePosition.ImageOnly;
                    }
                    else if (this.unified.Image == null)
                    {
                        this.unified.ImagePosition = NSCellImagePosition.NoImage;
                    }
                    else
                    {
                        this.unified.ImagePosition = NSCellImagePosition.ImageLeading;
                    }
                }

                this.InvalidateIntrinsicContentSize();
            }
        }

        [Export("Enabled")]
        public bool IsEnabled
        {
            get
            {
                return Enabled;
            }
            set
            {
                // Only this exported setter pushes the state into the child; setting the inherited
                // Enabled directly leaves the child as it was.
                Enabled = value;
                if (this.segmented != null)
                {
                    this.segmented.Enabled = value;
                    // Segment selection is what draws the accent highlight, so both halves are
                    // selected while enabled and cleared while disabled; the arrow image is
                    // regenerated because its stroke color depends on the enabled state.
                    this.segmented.SetSelected(value, 0);
                    this.segmented.SetSelected(value, 1);
                    this.segmented.SetImage(this.GetArrowImage(), 1);
                }

                if (this.unified != null)
                {
                    this.unified.Enabled = value;
                }
            }
        }

        [Export("Style")]
        public ComboButtonStyle Style
        {
            get
            {
                // Stored as an int; Rebuild builds the split control for Split and the unified
                // button for any other value.
                return (ComboButtonStyle)this.style;
            }

            set
            {
                this.style = (int)value;
                this.Rebuild();
            }
        }

        public override NSControlSize ControlSize
        {
            get => base.ControlSize;
            set
            {
                base.ControlSize = value;
                // Both children size their font from ControlSize when they are built, so a change
                // needs a new child.
                this.Rebuild();
                this.InvalidateIntrinsicContentSize();
            }
        }

        [Export("TextAlignment")]
        public NSTextAlignment TextAlignment
        {
            get
            {
                return this.textAlignment;
            }

            set
            {
                this.textAlignment = value;
                // Only the split child receives the alignment; the unified button is not updated.
                this.segmented?.SetAlignment(value, 0);
            }
        }

        [Export("ImageScaling")]
        public NSImageScaling ImageScaling
        {
            get
            {
                return this.imageScaling;
            }

            set
            {
                this.imageScaling = value;
                this.segmented?.SetImageScaling(value, 0);
                if (this.unified != null)
                {
                    this.unified.ImageScaling = value;
                }

                this.InvalidateIntrinsicContentSize();
            }
        }

        public enum ComboButtonStyle
        {
            Split = 0,
            Unified = 1,
        }

        private void Initialize()
        {
            this.WantsLayer = true;
            this.Layer!.MasksToBounds = false;
            this.TranslatesAutoresizingMaskIntoConstraints = false;
            this.StringValue = String.Empty;
            this.Enabled = true;
            // Setting ControlSize already runs Rebuild through its override, so a child exists
            // after this line; the Rebuild below builds it once more.
            this.ControlSize = NSControlSize.Regular;
            this.Rebuild();
        }

        private void Rebuild()
        {
            // Title and Image are read from the current child, so they must be saved before the
            // child references are cleared; once cleared, both getters return empty and null.
            string title = this.Title;
            NSImage? image = this.Image;

            this.segmented = null;
            this.unified = null;

            this.Subviews.ToList().ForEach(v =>
            {
                v.RemoveFromSuperview();
            });

            if (this.Style == ComboButtonStyle.Split)
            {
                this.ConfigureSplit();
            }
            else
            {
                this.ConfigureUnified();
            }

            // Restoring through the setters pushes the saved values into the new child and, for
            // the unified button, recomputes ImagePosition.
            this.Title = title;
            this.Image = image;

            this.InvalidateIntrinsicContentSize();
        }

        private void ConfigureSplit()
        {
            // SelectAny tracking lets both segments be selected together, and each click toggles
            // the clicked segment's selection; the handlers below select segments again to keep
            // the highlight.
            NSSegmentedControl segmentedControl = new NSSegmentedControl()
            {
                WantsLayer = true,
                TrackingMode = NSSegmentSwitchTracking.SelectAny,
                TranslatesAutoresizingMaskIntoConstraints = false,
                SegmentCount = 2,
                ControlSize = this.ControlSize,
                Enabled = IsEnabled,
                Font = NSFont.SystemFontOfSize(NSFont.SystemFontSizeForControlSize(this.ControlSize)),
            };

            segmentedControl.SetImage(this.Image, 0);
            segmentedControl.SetImageScaling(NSImageScaling.ProportionallyDown, 0);
            segmentedControl.SetLabel(this.Title, 0);
            segmentedControl.SetImage(this.GetArrowImage(), 1);
            segmentedControl.SetAlignment(NSTextAlignment.Justified, 0);
            segmentedControl.SetTag(1, 1);
            segmentedControl.SetMenu(this.Menu, 1);

            // Selecting both segments gives the whole control the accent highlight, and
            // SelectedSegment is then set back to 0.
            segmentedControl.SelectSegment(0);
            segmentedControl.SelectSegment(1);
            segmentedControl.SelectedSegment = 0;
            segmentedControl.SelectedSegmentBezelColor = NSColor.ControlAccent;
            // The arrow segment is 1.3 times the control-size font, capped at 16 points: a
            // 13-point font gives 16.9, so 16, and an 11-point font gives 14.3.
            segmentedControl.SetWidth(Math.Min(16, NSFont.SystemFontSizeForControlSize(this.ControlSize) * 1.3f), 1);

            segmentedControl.Activated += (sender, e) =>
            {
                this.OnSegmentedSelect(segmentedControl);
            };

            this.AddSubview(segmentedControl);
            this.AddConstraints(NSLayoutConstraint.FromVisualFormat("H:|[sc]|", 0, null, NSDictionary.FromObjectsAndKeys(new[] { segmentedControl }, new[] { "sc" })));
            this.AddConstraints(NSLayoutConstraint.FromVisualFormat("V:|[sc]|", 0, null, NSDictionary.FromObjectsAndKeys(new[] { segmentedControl }, new[] { "sc" })));

            this.segmented = segmentedControl;
        }

        private void ConfigureUnified()
        {
            NSCellImagePosition imagePosition;
            // When called from Rebuild both children are null, so Title reads empty and this picks
            // ImageOnly; Rebuild's restore of Title and Image then recomputes the position.
            if (string.IsNullOrEmpty(this.Title))
            {
                imagePosition = NSCellImagePosition.ImageOnly;
            }
            else if (this.Image != null)
            {
                imagePosition = NSCellImagePosition.ImageLeading;
            }
            else
            {
                imagePosition = NSCellImagePosition.NoImage;
            }
            DelayedMenuButton button = new DelayedMenuButton()
            {
                WantsLayer = true,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Bordered = true,
                Title = this.Title,
                Image = this.Image,
                ImagePosition = imagePosition,
                ImageScaling = this.ImageScaling,
                ControlSize = this.ControlSize,
                Enabled = this.Enabled
            };

            button.SetButtonType(NSButtonType.MomentaryPushIn);
            // The unified look has no arrow segment, so the menu is attached to the button as its
            // delayed menu.
            button.DelayedMenu = this.Menu;
            button.Font = NSFont.SystemFontOfSize(NSFont.SystemFontSizeForControlSize(this.ControlSize));


            button.Activated += (sender, e) =>
            {
                this.OnUnifiedSelect();
            };

            this.AddSubview(button);
            this.AddConstraints(NSLayoutConstraint.FromVisualFormat("H:|[dropdown]|", 0, null, NSDictionary.FromObjectsAndKeys(new[] { button }, new[] { "dropdown" })));
            this.AddConstraints(NSLayoutConstraint.FromVisualFormat("V:|[dropdown]|", 0, null, NSDictionary.FromObjectsAndKeys(new[] { button }, new[] { "dropdown" })));

            this.unified = button;
        }

        private void OnSegmentedSelect(NSSegmentedControl sender)
        {
            if (sender.SelectedSegment == 0)
            {
                PerformAction();
            }
            else
            {
                // Show arrow menu
                NSMenu? menu = this.Menu;
                if (menu != null)
                {
                    // Places the menu one frame height in from the right edge, where the arrow
                    // segment sits: a control 120 wide and 24 high gives x = 96.
                    nfloat x = this.Frame.Width - this.Frame.Height;
                    // The click toggled the arrow segment's selection off; selecting it again
                    // keeps its highlight.
                    segmented!.SetSelected(true, 1);
                    menu.PopUpMenu(null, new CGPoint(x, -6), this);
                }
            }
        }

        private void OnUnifiedSelect()
        {
            PerformAction();
        }

        private void PerformAction()
        {
            // Nothing is sent unless both Target and Action are set.
            if (this.Target != null && this.Action != null)
            {
                NSObject targetObj = Runtime.GetNSObject(this.Target.Handle);
                // Sends the action with this control as the argument; the zero-delay overload
                // queues the call on the current run loop instead of invoking it immediately.
                targetObj.PerformSelector(this.Action, this, 0);
            }

            if (segmented != null)
            {
                // Selects the action segment again, since the click toggled its selection.
                segmented.SetSelected(true, 0);
            }
        }

        private NSImage GetArrowImage()
        {
            // A 7 by 5 point chevron whose drawing handler reads the enabled state, window focus
            // and appearance, so a new image is made whenever one of those changes.
            return NSImage.ImageWithSize(new CGSize(7, 5), false, (CGRect rect) =>
            {
                // Create the path
                NSBezierPath arrow = new NSBezierPath();
                arrow.MoveTo(new CGPoint(0.5, 4));
                arrow.LineTo(new CGPoint(3.5, 1));
                arrow.LineTo(new CGPoint(6.5, 4));

                // Set color
                if (IsEnabled)
                {
                    if (Utils.IsWindowFocused(this.Window))
                    {
                        NSColor.White.SetStroke();
                    }
                    else
                    {
                        NSColor.Black.SetStroke();
                    }
                }
                else
                {
                    if (Utils.IsDarkAppearance())
                    {
                        NSColor.Black.SetStroke();
                    }
                    else
                    {
                        NSColor.DisabledControlText.SetStroke();
                    }
                }

                arrow.LineWidth = 1;
                arrow.Stroke();

                return true;
            });
        }

        public override CGSize IntrinsicContentSize
        {
            get
            {
                CGSize size;

                if (this.Style == ComboButtonStyle.Split)
                {
                    size = segmented!.IntrinsicContentSize;
                }
                else
                {
                    size = unified!.IntrinsicContentSize;
                }

                // Adds 15 points of width to the child's own size: a child of 80 by 22 reports 95
                // by 22. The child is dereferenced unchecked, which relies on Initialize having
                // run Rebuild.
                size.Width += 15;
                return size;
            }
        }

        public override NSMenu? Menu
        {
            get
            {
                return base.Menu;
            }
            set
            {
                // Stored on the base as well, so a child built later by Rebuild picks the menu up
                // in its Configure method.
                base.Menu = value;

                this.segmented?.SetMenu(value, 1);
                if (this.unified != null)
                {
                    this.unified.DelayedMenu = value;
                }
            }
        }

        public override bool Hidden
        {
            get
            {
                return base.Hidden;
            }
            set
            {
                base.Hidden = value;
                if (this.segmented != null)
                {
                    this.segmented.Hidden = value;
                }

                if (this.unified != null)
                {
                    this.unified.Hidden = value;
                }
            }
        }

        public override void ViewDidMoveToWindow()
        {
            base.ViewDidMoveToWindow();

            // Detaching from the previous window before attaching to the new one keeps handlers
            // from piling up when the view moves between windows or is removed, in which case
            // Window is null.
            if (this._window != null)
            {
                this._window.DidResignMain -= this.OnWindowLostFocus;
                this._window.DidBecomeMain -= this.OnWindowFocused;
            }

            this._window = this.Window;
            if (this._window != null)
            {
                this._window.DidResignMain += this.OnWindowLostFocus;
                this._window.DidBecomeMain += this.OnWindowFocused;
            }
        }

        private void OnWindowFocused(object? sender, EventArgs e)
        {
            // Regenerates the arrow because its stroke color depends on whether the window is
            // focused.
            segmented?.SetImage(this.GetArrowImage(), 1);
        }

        private void OnWindowLostFocus(object? sender, EventArgs e)
        {
            segmented?.SetImage(this.GetArrowImage(), 1);
        }

        protected override void Dispose(bool disposing)
        {
            // Detaches from the window's events so the window no longer holds handlers that point
            // at this view.
            if (this._window != null)
            {
                this._window.DidResignMain -= this.OnWindowLostFocus;
                this._window.DidBecomeMain -= this.OnWindowFocused;
            }

            base.Dispose(disposing);
        }

        private void OnUnifiedButtonActivated(object sender, EventArgs e)
        {
            OnUnifiedSelect();
        }
    }
}
