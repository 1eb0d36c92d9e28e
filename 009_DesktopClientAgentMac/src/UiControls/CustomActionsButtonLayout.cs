/*
 * Stack view that acts once it lands in a window which is also its accessibility parent: it then
 * sets the constant of every constraint on that window's content view that involves it to 20
 * points.
 */
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac.UiControls;

[Register($"{nameof(CustomActionsButtonLayout)}")]
public class CustomActionsButtonLayout : NSStackView
{
    private static readonly nfloat StandardValue = 20;

    public CustomActionsButtonLayout(NativeHandle handle) : base(handle)
    {
    }

    public override void ViewDidMoveToWindow()
    {
        base.ViewDidMoveToWindow();

        // Only acts when the accessibility parent is the window itself.
        if (AccessibilityParent is not NSWindow window || window.ContentView is null)
        {
            return;
        }

        // Only constraints held by the content view itself are checked.
        foreach (var constraint in window.ContentView.Constraints)
        {
            if (constraint.FirstItem == this || constraint.SecondItem == this)
            {
                constraint.Constant = StandardValue;
            }
        }
    }
}
