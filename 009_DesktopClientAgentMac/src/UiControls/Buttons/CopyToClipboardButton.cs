/*
 * Icon button that copies a fixed string to the clipboard when clicked and briefly swaps its icon
 * for an animated checkmark. The click disables the button, clears the icon and adds a
 * CheckmarkView. Once the checkmark animation completes and a further half-second wait passes, the
 * view is removed and disposed, and the icon and the enabled state come back.
 */
using System.Threading.Tasks;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls.Buttons;

public class CopyToClipboardButton : NSButton
{
    private readonly string _stringToBeCopied;
    private readonly NSImage _clibpoardImage = NSImage.GetSystemSymbol("doc.on.doc", null);
    private static readonly CGSize _frameSize = new CGSize(18, 16);

    public CopyToClipboardButton(string stringToBeCopied) : base(new CGRect(CGPoint.Empty, _frameSize))
    {
        // Width and height constraints hold the button at 18 by 16 points under Auto Layout.
        WidthAnchor.ConstraintEqualTo(_frameSize.Width).Active = true;
        HeightAnchor.ConstraintEqualTo(_frameSize.Height).Active = true;
        _stringToBeCopied = stringToBeCopied;

        SetButtonType(NSButtonType.MomentaryPushIn);
        BezelStyle = NSBezelStyle.RegularSquare;
        Bordered = false;
        Target = this;
        Action = new Selector("Click:");
        SetClipBoardImage();
    }

    protected CopyToClipboardButton(NSObjectFlag t) : base(t)
    {
    }

    protected internal CopyToClipboardButton(NativeHandle handle) : base(handle)
    {
    }

    private void SetClipBoardImage()
    {
        Image = _clibpoardImage;
    }

    private CheckmarkView CreateCheckMarkView()
    {
        // For an 18 by 16 frame, this gives a 13.5 by 12 checkmark at (2.25, 2.4). The vertical
        // inset is 1.2 times the horizontal fraction.
        var scale = 0.75;
        var checkImageSize = new CGSize(Frame.Width * scale, Frame.Height * scale);
        var halfScaleDelta = (1 - scale) / 2.0;
        var origin =
            new CGPoint(Frame.Width * halfScaleDelta, Frame.Height * (halfScaleDelta * 1.2));
        return new CheckmarkView(new CGRect(origin, checkImageSize));
    }

    [Export("Click:")]
    public void Click(NSObject sender)
    {
        // Disabling blocks repeat clicks until OnAnimationFinished re-enables the button.
        Enabled = false;
        Image = null;
        CheckmarkView checkmark = CreateCheckMarkView();
        AddSubview(checkmark);
        checkmark.ShowCheckmark(true, true, async () => { await OnAnimationFinished(checkmark); });
        Utils.CopyToClipboard(_stringToBeCopied);
    }

    private async Task OnAnimationFinished(CheckmarkView checkmarkView)
    {
        await Task.Delay(500);
        checkmarkView.RemoveFromSuperview();
        checkmarkView.Dispose();
        Enabled = true;
        SetClipBoardImage();
    }
}
