/*
 * Button whose mouse-down, when a DelayedMenu is set and the button is enabled, puts back the
 * Action selector afterwards, undoing any change made to it during the base class's click
 * tracking.
 */
using System;
using AppKit;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls.Buttons;

internal class DelayedMenuButton : NSButton
{
    public NSMenu DelayedMenu { get; set; }

    public DelayedMenuButton()
    {
    }

    public DelayedMenuButton(IntPtr handle) : base(handle)
    {
    }

    public DelayedMenuButton(NSCoder coder) : base(coder)
    {
    }

    public override void MouseDown(NSEvent theEvent)
    {
        if (DelayedMenu is null || !Enabled)
        {
            base.MouseDown(theEvent);
            return;
        }

        var savedAction = Action;
        base.MouseDown(theEvent);
        Action = savedAction;
    }
}
