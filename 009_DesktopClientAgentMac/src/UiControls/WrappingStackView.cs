/*
 * Stack view that positions its visible subviews itself. When horizontal, it flows them into rows
 * that wrap at the available width; when vertical, into columns that wrap at the available height.
 * It then pins its own height or width to the content with a constraint. Arranged subviews are
 * released when the view enters a window, so the frames set in Layout after the base pass decide
 * placement. Being flipped puts the origin at the top, so rows stack downward.
 */
using System;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

[Register(nameof(WrappingStackView))]
public class WrappingStackView : NSStackView
{
    /// <summary>
    /// Holds the total row height computed by the horizontal pass, which also activates it.
    /// </summary>
    private readonly NSLayoutConstraint _heightConstraint;
    private readonly NSLayoutConstraint _widthConstraint;

    public WrappingStackView()
    {
        _heightConstraint = HeightAnchor.ConstraintEqualTo(0);
        _widthConstraint = WidthAnchor.ConstraintEqualTo(0);
    }

    public WrappingStackView(NSCoder coder) : base(coder)
    {
    }

    public WrappingStackView(CGRect frameRect) : base(frameRect)
    {
        _heightConstraint = HeightAnchor.ConstraintEqualTo(0);
        _widthConstraint = WidthAnchor.ConstraintEqualTo(0);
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
        _heightConstraint = HeightAnchor.ConstraintEqualTo(0);
        _widthConstraint = WidthAnchor.ConstraintEqualTo(0);
    }

    public override bool IsFlipped => true;

    public override void ViewDidMoveToWindow()
    {
        // RemoveArrangedSubview keeps each view as a subview, so it stays visible but the stack no
        // longer positions it.
        foreach (var view in ArrangedSubviews) RemoveArrangedSubview(view);

        UpdateLayoutHorizontal();
    }

    private void UpdateLayoutHorizontal()
    {
        nfloat cursorX = 0f;
        nfloat cursorY = 0;
        nfloat rowHeight = 0;

        var viewWidth = Frame.Width;

        // A visible vertical scroller widens the usable row width by its own width.
        if (EnclosingScrollView is not null && EnclosingScrollView.HasVerticalScroller)
            // take into consideration vertical scroller width (if it is visible)
            if (!(EnclosingScrollView.VerticalScroller?.Hidden ?? true))
                viewWidth = Frame.Width + EnclosingScrollView.VerticalScroller.Frame.Width;

        foreach (var view in Subviews.Where(view => !view.Hidden))
        {
            // take into consideration row content insets applied to centralize text vertically
            var finalWidth = view.Frame.Width;
            // Text fields advance the cursor 4 points less, while the wrap test uses their full
            // width.
            if (view is NSTextField)
                finalWidth -= 4;

            // With width 100 and spacing 8, views 40, 40 and 30 wide: the first two land at x 0
            // and 48, and the third wraps since 96 + 30 exceeds 100.
            if (cursorX + view.Frame.Width > viewWidth)
            {
                cursorX = 0;
                cursorY += rowHeight + Spacing;
                rowHeight = 0;
            }

            view.SetFrameOrigin(new CGPoint(cursorX, cursorY));
            rowHeight = (nfloat)Math.Max(view.Frame.Height, rowHeight);
            cursorX += finalWidth + Spacing;
        }

        // Two rows 20 high with spacing 8 leave cursorY at 28, so the content is 48 high.
        var contentSize = new CGSize(Frame.Width, cursorY + rowHeight);
        if (!contentSize.Equals(Frame))
        {
            _heightConstraint.Constant = contentSize.Height;
            _heightConstraint.Active = true;
        }
    }

    private void UpdateLayoutVertical()
    {
        nfloat cursorX = 0f;
        nfloat cursorY = 0;
        nfloat columnWidth = 0;

        var viewHeight = Frame.Height;

        if (EnclosingScrollView is not null && EnclosingScrollView.HasHorizontalScroller)
            // take into consideration horizontal scroller height (if it is visible)
            if (!(EnclosingScrollView.HorizontalScroller?.Hidden ?? true))
                viewHeight = Frame.Height + EnclosingScrollView.HorizontalScroller.Frame.Height;

        foreach (var view in Subviews.Where(view => !view.Hidden))
        {
            // Same flow as the horizontal pass with the axes swapped: a new column starts when the
            // next view would pass the available height.
            if (cursorY + view.Frame.Height > viewHeight)
            {
                cursorY = 0;
                cursorX += columnWidth + Spacing;
                columnWidth = 0;
            }

            view.SetFrameOrigin(new CGPoint(cursorX, cursorY));
            columnWidth = (nfloat)Math.Max(view.Frame.Width, columnWidth);
            cursorY += view.Frame.Height + Spacing;
        }

        var contentSize = new CGSize(cursorX + columnWidth, Frame.Height);
        if (!contentSize.Equals(Frame))
        {
            _widthConstraint.Constant = contentSize.Width;
            _widthConstraint.Active = true;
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
