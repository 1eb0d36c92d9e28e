using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

/// <summary>
/// A stack view that lays out visible subviews in rows (horizontal) or columns (vertical), wrapping
/// whenever the next view would overflow.
/// </summary>
[Register(nameof(WrappingStackView))]
public class WrappingStackView : NSStackView
{
    private readonly NSLayoutConstraint _heightAnchor;
    private readonly NSLayoutConstraint _widthAnchor;

    public WrappingStackView()
    {
        _heightAnchor = HeightAnchor.ConstraintEqualTo(0);
        _widthAnchor = WidthAnchor.ConstraintEqualTo(0);
    }

    public WrappingStackView(NSCoder coder) : base(coder)
    {
    }

    public WrappingStackView(CGRect frameRect) : base(frameRect)
    {
        _heightAnchor = HeightAnchor.ConstraintEqualTo(0);
        _widthAnchor = WidthAnchor.ConstraintEqualTo(0);
    }

    protected WrappingStackView(NSObjectFlag t) : base(t)
    {
    }

    /// <summary>
    /// This constructor, like the parameterless and frame constructors, creates the size
    /// constraints; with the other constructors, layout dereferences a null constraint.
    /// </summary>
    protected internal WrappingStackView(NativeHandle handle) : base(handle)
    {
        _heightAnchor = HeightAnchor.ConstraintEqualTo(0);
        _widthAnchor = WidthAnchor.ConstraintEqualTo(0);
    }

    public override bool IsFlipped => true;

    public override void ViewDidMoveToWindow()
    {
        // Removing the arranged subviews stops NSStackView from positioning them, leaving frame
        // placement to this class.
        foreach (var view in ArrangedSubviews) RemoveArrangedSubview(view);

        UpdateLayoutHorizontal();
    }

    private void UpdateLayoutHorizontal()
    {
        nfloat cursorX = 0f;
        nfloat cursorY = 0;
        nfloat nextY = 0;

        var viewWidth = Frame.Width;

        if (EnclosingScrollView is not null && EnclosingScrollView.HasVerticalScroller)
            // take into consideration vertical scroller width (if it is visible)
            if (!(EnclosingScrollView.VerticalScroller?.Hidden ?? true))
                viewWidth = Frame.Width + EnclosingScrollView.VerticalScroller.Frame.Width;

        // Example: width 100, spacing 8, widths 40, 40, 40 put views at x 0 and 48; the third
        // would end at 136, so it wraps to a new row.
        foreach (var view in Subviews.Where(view => !view.Hidden))
        {
            // take into consideration row content insets applied to centralize text vertically
            var finalWidth = view.Frame.Width;
            // Text fields advance the cursor 4 points less than their frame width, though the
            // overflow check uses the full width.
            if (view is NSTextField)
                finalWidth -= 4;

            if (cursorX + view.Frame.Width > viewWidth)
            {
                cursorX = 0;
                cursorY += nextY + Spacing;
                nextY = 0;
            }

            view.SetFrameOrigin(new CGPoint(cursorX, cursorY));
            nextY = (nfloat)Math.Max(view.Frame.Height, nextY);
            cursorX += finalWidth + Spacing;
        }

        // Total height is the last row's y plus its tallest view; it is applied through the height
        // constraint.
        var frame = new CGSize(Frame.Width, cursorY + nextY);
        if (!frame.Equals(Frame))
        {
            _heightAnchor.Constant = frame.Height;
            _heightAnchor.Active = true;
        }
    }

    /// <summary>
    /// Mirrors the horizontal pass with axes swapped and grows width instead of height.
    /// </summary>
    private void UpdateLayoutVertical()
    {
        nfloat cursorX = 0f;
        nfloat cursorY = 0;
        nfloat nextX = 0;

        var viewHeight = Frame.Height;

        if (EnclosingScrollView is not null && EnclosingScrollView.HasHorizontalScroller)
            // take into consideration horizontal scroller height (if it is visible)
            if (!(EnclosingScrollView.HorizontalScroller?.Hidden ?? true))
                viewHeight = Frame.Height + EnclosingScrollView.HorizontalScroller.Frame.Height;

        foreach (var view in Subviews.Where(view => !view.Hidden))
        {
            if (cursorY + view.Frame.Height > viewHeight)
            {
                cursorY = 0;
                cursorX += nextX + Spacing;
                nextX = 0;
            }

            view.SetFrameOrigin(new CGPoint(cursorX, cursorY));
            nextX = (nfloat)Math.Max(view.Frame.Width, nextX);
            cursorY += view.Frame.Height + Spacing;
        }

        var frame = new CGSize(cursorX + nextX, Frame.Height);
        if (!frame.Equals(Frame))
        {
            _widthAnchor.Constant = frame.Width;
            _widthAnchor.Active = true;
        }
    }

    public override void Layout()
    {
        base.Layout();

        switch (Orientation)
        {
            case NSUserInterfaceLayoutOrientation.Horizontal:
                UpdateLayoutHorizontal();
                break;
            case NSUserInterfaceLayoutOrientation.Vertical:
                UpdateLayoutVertical();
                break;
            default:
                break;
        }
    }
}
