/*
 * A dimming overlay that, while visible, darkens its area with a 30% black layer, shows a centered
 * spinner with an optional title, and disables every enabled control in its superview. Hiding it
 * re-enables those same controls. It detects showing and hiding by overriding the KVO hooks
 * WillChangeValue and DidChangeValue for the "Hidden" key. A stopwatch started on show makes a
 * hide wait until the overlay has been visible for at least 200 ms. The stack view holding the
 * spinner and label is only built once the box moves to a window.
 */
using CoreGraphics;

using Foundation;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using AppKit;

using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

[Register("DimmingBox")]
public class DimmingBox : NSBox {
    /// <summary>
    /// Binding-option key that names the value transformer used for the label's hidden binding.
    /// </summary>
    private const string NSValueTransformerName = "NSValueTransformerName";
    private NSProgressIndicator? _progressIndicator;
    /// <summary>
    /// Only the controls that were enabled when the box was shown, so hiding restores just these
    /// and leaves already-disabled controls disabled.
    /// </summary>
    private List<NSControl>? _disabledControls;
    private string? _progressTitle;
    private NSStackView? _stackView;
    /// <summary>
    /// The setter raises KVO notifications by hand so the bound label follows title changes.
    /// </summary>
    [ExportExtended("ProgressTitle")]
    public string? ProgressTitle {
        get => _progressTitle;
        set {
            WillChangeValue("ProgressTitle");
            _progressTitle = value;
            DidChangeValue("ProgressTitle");
        }
    }
    private readonly Stopwatch _stopWatch = new();

    /// <summary>
    /// Smallest time the overlay stays visible, so a very short operation does not just flash it.
    /// </summary>
    private static readonly TimeSpan s_minimumDimmingTime = TimeSpan.FromMilliseconds(200);

    public DimmingBox(NativeHandle handle) : base(handle) {
        WantsLayer = true;
        Layer.BackgroundColor = NSColor.Black.ColorWithAlphaComponent(0.3f).CGColor;
        Layer.BorderWidth = 0;
        Transparent = true;
    }
    public override void ViewDidMoveToWindow() {
        base.ViewDidMoveToWindow();
        // The spinner and label are built here rather than in the constructor, so _stackView stays
        // null until the box is in a window.
        InitializeProgressIndicator();
    }
    public override void ViewDidChangeEffectiveAppearance() {
        base.ViewDidChangeEffectiveAppearance();
        // An appearance change can arrive before the stack view exists.
        if (_stackView == null) {
            return;
        }
        UpdateStackViewLayer();
    }
    private void InitializeProgressIndicator() {
        _stackView = new NSStackView {
            Orientation = NSUserInterfaceLayoutOrientation.Horizontal,
            TranslatesAutoresizingMaskIntoConstraints = false,
            Alignment = NSLayoutAttribute.CenterX,
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable,
            EdgeInsets = new NSEdgeInsets(10, 10, 10, 10)
        };
        // Maximum hugging in both directions keeps the stack at its content size instead of
        // stretching across the box.
        _stackView.SetHuggingPriority(1000f, NSLayoutConstraintOrientation.Vertical);
        _stackView.SetHuggingPriority(1000f, NSLayoutConstraintOrientation.Horizontal);
        UpdateStackViewLayer();
        _progressIndicator = new NSProgressIndicator {
            ControlSize = NSControlSize.Regular,
            Style = NSProgressIndicatorStyle.Spinning,
            IsDisplayedWhenStopped = true,
            TranslatesAutoresizingMaskIntoConstraints = true
        };
        var progressTextField = NSTextField.CreateLabel(string.Empty);
        progressTextField.Alignment = NSTextAlignment.Center;
        _stackView.AddArrangedSubview(_progressIndicator);
        _stackView.AddArrangedSubview(progressTextField);
        progressTextField.Bind(new NSString("value"), this, "self.ProgressTitle", null);
        // The label's hidden state follows ProgressTitle, passed through the value transformer
        // registered under this name.
        progressTextField.Bind(new NSString("hidden"), this, "self.ProgressTitle", NSDictionary.FromObjectAndKey(new NSString("IsStringEmptyTransformer"), NSObject.FromObject(NSValueTransformerName)));
        AddSubview(_stackView);
        // Centers the spinner panel in the box.
        _stackView.CenterXAnchor.ConstraintEqualTo(CenterXAnchor).Active = true;
        _stackView.CenterYAnchor.ConstraintEqualTo(CenterYAnchor).Active = true;
    }
    private void UpdateStackViewLayer() {
        // CGColor takes a one-off snapshot, so the colors are resolved under the box's effective
        // appearance; the panel is white or black at 80% opacity depending on
        // Utils.IsDarkAppearance.
        EffectiveAppearance.PerformAsCurrentDrawingAppearance(() => {
            _stackView!.WantsLayer = true;
            _stackView.Layer.BackgroundColor = (Utils.IsDarkAppearance() ? NSColor.Black : NSColor.White).ColorWithAlphaComponent(0.8f).CGColor;
            _stackView.Layer.CornerRadius = 8;
            _stackView.Layer.BorderColor = NSColor.TertiaryLabel.CGColor;
            _stackView.Layer.BorderWidth = 1;
        });
    }
    /// <summary>
    /// Depth-first search of the view tree that collects every NSControl. It skips the excluded
    /// view's whole subtree, which is how the box avoids disabling itself. A null root gives an
    /// empty list.
    /// </summary>
    private List<NSControl> FindAllControlsInSuperview(NSView superview, NSView exclude) {
        var allControls = new List<NSControl>();
        if (superview == null) {
            return allControls;
        }
        foreach (var currentView in superview.Subviews) {
            if (currentView == exclude) {
                continue;
            }
            if (currentView is NSControl control) {
                allControls.Add(control);
            }
            allControls.AddRange(FindAllControlsInSuperview(currentView, exclude));
        }
        return allControls;
    }
    public override void WillChangeValue(string forKey) {
        base.WillChangeValue(forKey);
        // Only acts while the box is still visible, that is, just before it becomes hidden.
        if (string.Equals(forKey, nameof(Hidden), StringComparison.InvariantCultureIgnoreCase) && !Hidden) {
            if (_stopWatch.IsRunning) {
                _stopWatch.Stop();
                // Example: shown 50 ms ago gives 150 ms of sleep, while 300 ms ago gives a
                // negative remainder and no wait. The sleep blocks the calling thread.
                TimeSpan remainingTime = s_minimumDimmingTime - _stopWatch.Elapsed;
                if (remainingTime.TotalMilliseconds > 0) {
                    Thread.Sleep(remainingTime);
                }
            }
        }
    }
    public override void DidChangeValue(string forKey) {
        base.DidChangeValue(forKey);
        if (string.Equals(forKey, nameof(Hidden), StringComparison.InvariantCultureIgnoreCase)) {
            if (Hidden) {
                _progressIndicator!.StopAnimation(this);
                _disabledControls?.ForEach(control => control.Enabled = true);
            } else {
                _progressIndicator!.StartAnimation(this);
                // Snapshots the enabled controls before disabling them, so the later re-enable
                // touches only these.
                _disabledControls = FindAllControlsInSuperview(Superview, this).Where(control => control.Enabled).ToList();
                _disabledControls.ForEach(control => control.Enabled = false);
                // Starts the minimum-visibility timer that WillChangeValue checks on hide.
                _stopWatch.Restart();
            }
        }
    }
}
