/*
 * Text view that sizes itself to its own text. On every layout pass it forces the text to be laid
 * out, reads the area the glyphs actually use, and pins fixed width and height constraints to that
 * size rounded up to whole points. The two constraints are kept across passes, and only their
 * constants change. They are made in Layout when the construction path did not already make them.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Mac.UiControls;

[Register($"{nameof(AutoHeightRichtTextBox)}")]
public class AutoHeightRichtTextBox : NSTextView
{
    private NSLayoutConstraint _heightConstraint;
    private NSLayoutConstraint _widthConstraint;

    public AutoHeightRichtTextBox()
    {
    }

    public AutoHeightRichtTextBox(NSCoder coder)
        : base(coder)
    {
    }

    public AutoHeightRichtTextBox(CGRect frameRect)
        : base(frameRect)
    {
    }

    public AutoHeightRichtTextBox(CGRect frameRect, NSTextContainer container)
        : base(frameRect, container)
    {
    }

    protected AutoHeightRichtTextBox(NSObjectFlag t)
        : base(t)
    {
    }

    /// <summary>
    /// Only this constructor builds the constraints up front; objects made through the others
    /// get them created on first layout.
    /// </summary>
    protected internal AutoHeightRichtTextBox(NativeHandle handle)
        : base(handle)
    {
        Appearance = NSApplication.SharedApplication.EffectiveAppearance;
        _heightConstraint = HeightAnchor.ConstraintEqualTo(0);
        _widthConstraint = WidthAnchor.ConstraintEqualTo(0);
        // Removes the container's per-line side inset, so the measured width covers just the text.
        TextContainer.LineFragmentPadding = 0;
    }

    public override void Layout()
    {
        base.Layout();

        var contentSize = GetContentSize();

        _heightConstraint ??= HeightAnchor.ConstraintEqualTo(0);
        _widthConstraint ??= WidthAnchor.ConstraintEqualTo(0);
        // Rounds fractional sizes up, so the view is never smaller than its text; for example, a
        // used height of 17.2 becomes a constant of 18.
        _heightConstraint.Constant = (nfloat)Math.Ceiling(contentSize.Height);
        _heightConstraint.Active = true;
        _widthConstraint.Constant = (nfloat)Math.Ceiling(contentSize.Width);
        _widthConstraint.Active = true;
    }

    private CGSize GetContentSize()
    {
        var layoutManager = LayoutManager;
        var textContainer = TextContainer;

        if (layoutManager is null || textContainer is null)
        {
            return CGSize.Empty;
        }

        // Forces layout of the whole text first, so the used rectangle reflects all of it rather
        // than only what had been laid out so far.
        layoutManager.EnsureLayoutForTextContainer(textContainer);
        return layoutManager.GetUsedRect(textContainer).Size;
    }
}
