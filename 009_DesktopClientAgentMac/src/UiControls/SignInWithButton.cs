/*
 * Branded sign-in button loaded from a nib, with a rounded, shadowed layer and a tinted logo on
 * its left. Init must run before the button is shown or pressed, since it stores the theme
 * provider, the default color and the logo view that every later handler uses. Its colors switch
 * between a filled style and a white style as its window gains or loses main status. A press runs
 * its own event loop: it snapshots the current colors, shifts them, keeps that highlight only
 * while the pointer stays inside, and restores the snapshot on release.
 */
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Mac.Extensions;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

[Register(nameof(SignInWithButton))]
internal class SignInWithButton : NSButton
{
    /// <summary>
    /// Colors captured at press time, so release restores whichever style, active-window or
    /// inactive-window, was showing.
    /// </summary>
    private struct OriginalColors
    {
        public NSColor LogoTintColor { get; set; }
        public NSColor ButtonTintColor { get; set; }
        public CGColor LayerBackgroundColor { get; set; }
    }

    private ThemeProvider _themeProvider;
    /// <summary>
    /// Fraction used to blend colors toward white in dark themes, or toward black in light ones,
    /// while the button is pressed.
    /// </summary>
    private readonly nfloat HighlightShadowConstant = (nfloat)0.1;
    private readonly NSColor _defaultTint = NSColor.White;
    private NSColor _defaultColor;
    private NSImageView _logoView;

    public SignInWithButton(NativeHandle handle) : base(handle)
    {
        WantsLayer = true;
        Layer.CornerRadius = 7;
        Layer.ShadowColor = NSColor.Black.CGColor;
        Layer.ShadowOffset = new CGSize(0, 1);
        Layer.ShadowRadius = 0.5f;
        Layer.ShadowOpacity = 0.4f;
        // With masking off, the shadow draws outside the rounded bounds.
        Layer.MasksToBounds = false;
    }

    public void Init(string brand, NSColor defaultColor, ThemeProvider themeProvider)
    {
        _themeProvider = themeProvider;
        _defaultColor = defaultColor;
        // Replaces a placeholder token in the nib title with the brand name.
        Title = Title.Replace("FennoNo", brand);
        Layer.BackgroundColor = _defaultColor.CGColor;
        Layer.ShadowColor = NSColor.Black.CGColor;

        var sizedImage = NSImage.ImageNamed("AppIcon.png").Resize(null, 16);
        // As a template image, the logo takes its color from ContentTintColor.
        sizedImage.Template = true;
        _logoView = NSImageView.FromImage(sizedImage);
        _logoView.ContentTintColor = _defaultTint;
        AddSubview(_logoView);
        _logoView.TranslatesAutoresizingMaskIntoConstraints = false;
        _logoView.CenterYAnchor.ConstraintEqualTo(CenterYAnchor).Active = true;
        _logoView.HeightAnchor.ConstraintEqualTo(HeightAnchor).Active = true;

        // Pins the logo's left edge 20 points inside the button's left edge.
        AddConstraint(NSLayoutConstraint.Create(_logoView, NSLayoutAttribute.Left,
            NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1, 20));
    }

    public override void ViewDidMoveToWindow()
    {
        base.ViewDidMoveToWindow();
        if (Window == null)
        {
            return;
        }

        Window.DidResignMain += OnWindowDidResignMain;
        Window.DidBecomeMain += OnWindowDidBecomeMain;
    }

    private void OnWindowDidBecomeMain(object sender, EventArgs e)
    {
        _logoView.ContentTintColor = NSColor.White;
        Layer.BackgroundColor = _defaultColor.CGColor;
        ContentTintColor = NSColor.White;
    }

    private void OnWindowDidResignMain(object sender, EventArgs e)
    {
        // While the window is not main, the button switches to a white background with the logo in
        // the default color and a black title.
        Layer.BackgroundColor = NSColor.White.CGColor;
        _logoView.ContentTintColor = _defaultColor;
        ContentTintColor = NSColor.Black;
    }

    private void OnActivateButton(OriginalColors originalColors)
    {
        if (_themeProvider.IsDark)
        {
            // At level 0.1, each color moves a tenth of the way toward white here, or toward black
            // in the light-theme branch.
            _logoView.ContentTintColor = originalColors.LogoTintColor.HighlightWithLevel(HighlightShadowConstant);
            ContentTintColor = originalColors.ButtonTintColor.HighlightWithLevel(HighlightShadowConstant);
            Layer.BackgroundColor =
                NSColor.FromCGColor(originalColors.LayerBackgroundColor).HighlightWithLevel(HighlightShadowConstant)
                    .CGColor;
        }
        else
        {
            _logoView.ContentTintColor = originalColors.LogoTintColor.ShadowWithLevel(HighlightShadowConstant);
            ContentTintColor = originalColors.ButtonTintColor.ShadowWithLevel(HighlightShadowConstant);
            Layer.BackgroundColor = NSColor.FromCGColor(originalColors.LayerBackgroundColor)
                .ShadowWithLevel(HighlightShadowConstant).CGColor;
        }
    }

    private void OnDeactivateButton(OriginalColors originalColors)
    {
        _logoView.ContentTintColor = originalColors.LogoTintColor;
        ContentTintColor = originalColors.ButtonTintColor;
        Layer.BackgroundColor = originalColors.LayerBackgroundColor;
    }

    public override void MouseDown(NSEvent theEvent)
    {
        var originalColors = new OriginalColors
        {
            LogoTintColor = _logoView.ContentTintColor,
            ButtonTintColor = ContentTintColor,
            LayerBackgroundColor = Layer.BackgroundColor
        };

        OnActivateButton(originalColors);
        var nextEvent = theEvent;
        // Blocks until the left button is released. nextEvent comes back holding that mouse-up
        // event.
        MouseEventLoop(originalColors, ref nextEvent);
        // The base handler receives the mouse-up event, not the original mouse-down.
        base.MouseDown(nextEvent);
        OnDeactivateButton(originalColors);
    }

    private void MouseEventLoop(OriginalColors originalColors, ref NSEvent nextEvent)
    {
        var isButtonHighlighted = true;
        var isMouseUp = false;

        while (!isMouseUp)
        {
            // Pulls only drag and mouse-up events from the window's queue.
            nextEvent = Window.NextEventMatchingMask(NSEventMask.LeftMouseUp | NSEventMask.LeftMouseDragged);
            // Passing a null view converts from window coordinates.
            var viewLocation = ConvertPointFromView(nextEvent.LocationInWindow, null);
            var isMouseWithinBounds = Bounds.Contains(viewLocation);

            switch (nextEvent.Type)
            {
                case NSEventType.LeftMouseUp:
                    isMouseUp = true;
                    break;

                case NSEventType.LeftMouseDragged:
                    // The highlight flag limits recoloring to the moments the pointer crosses the
                    // edge, not every drag event.
                    if (isMouseWithinBounds && !isButtonHighlighted)
                    {
                        OnActivateButton(originalColors);
                        isButtonHighlighted = true;
                    }
                    else if (!isMouseWithinBounds && isButtonHighlighted)
                    {
                        OnDeactivateButton(originalColors);
                        isButtonHighlighted = false;
                    }

                    break;
            }
        }
    }
}
