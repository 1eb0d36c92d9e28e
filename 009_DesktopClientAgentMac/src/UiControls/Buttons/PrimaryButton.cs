/*
 * Provides a push button that draws its bezel in the system accent color while enabled and falls
 * back to the default bezel while disabled. Both constructors run Initialize, and the Enabled
 * override reapplies the color on every change, so the look follows the state.
 */
namespace DesktopClient.Agent.Mac.UiControls.Buttons
{
    using System;
    using Foundation;
    using ObjCRuntime;
    using AppKit;

    [Register("PrimaryButton")]
    public class PrimaryButton : CustomButton
    {
        public PrimaryButton(string title, Action action)
            : base(title, action)
        {
            Initialize();
        }

        public PrimaryButton(NativeHandle handle)
            : base(handle)
        {
            Initialize();
        }

        private void Initialize()
        {
            SetButtonType(NSButtonType.MomentaryPushIn);
            UpdateBezelColor();
        }

        private void UpdateBezelColor()
        {
            // A null bezel color drops the accent and leaves AppKit's default bezel for the
            // disabled state.
            BezelColor = Enabled ? NSColor.ControlAccent : null;
        }

        public override bool Enabled
        {
            get => base.Enabled;
            set
            {
                base.Enabled = value;
                UpdateBezelColor();
            }
        }
    }
}
