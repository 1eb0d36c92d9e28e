/*
 * Push button that runs a delegate, passed at construction, when clicked. The click goes through
 * the button's own target-action selector. The button reports a width 15 points wider than the
 * base size, so its title gets extra room; a base width of 80 is reported as 95.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls.Buttons;

[Register("CustomButton")]
public class CustomButton : NSButton
{
    private readonly System.Action _action;
    /// <summary>
    /// Created once only to lend its default button font to every CustomButton.
    /// </summary>
    private static readonly NSButton _helperButton = NSButton.CreateButton("helper", delegate { });
    private static readonly nfloat WidthPadding = 15f;

    public override CGSize IntrinsicContentSize
    {
        get
        {
            CGSize result = base.IntrinsicContentSize;
            result.Width += WidthPadding;
            return result;
        }
    }

    public CustomButton(NativeHandle handle) : base(handle)
    {
    }

    public CustomButton(string title, System.Action action)
    {
        Title = title;
        Action = new Selector("OnButtonClicked:");
        Target = this;
        _action = action;
        BezelStyle = NSBezelStyle.Rounded;
        Font = _helperButton.Font;
        SetButtonType(NSButtonType.MomentaryPushIn);
        State = NSCellStateValue.On;
    }

    [Action("OnButtonClicked:")]
    public void OnButtonClicked(NSObject sender)
    {
        _action();
    }
}
