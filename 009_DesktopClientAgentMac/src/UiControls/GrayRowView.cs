/*
 * A table row view that draws its own rounded selection background instead of the default overlay.
 * While the row is selected, it recolors every text field in its view tree from a palette chosen
 * by light or dark appearance. When the row is deselected, it restores each field's original color
 * or its textColor binding. The original state of each field is saved once, the first time the
 * field is seen. Selection changes, appearance changes and added subviews all trigger the same
 * recursive walk.
 */
using System.Collections.Generic;
using System.Linq;

using AppKit;
using CoreGraphics;

using Foundation;

using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

[Register("GrayRowView")]
public class GrayRowView : NSTableRowView {
    /// <summary>
    /// Marks a field as secondary so it stays secondary after its color has been replaced.
    /// </summary>
    private const int SecondaryLabelTag = 1;
    private record BindingInfo(NSObject Observable, NSString Binding, string KeyPath, NSDictionary? Options);
    private record OriginalTextColor(NSColor? OriginalColor, BindingInfo? BindingInfo);
    private record ColorPallete(NSColor SelectedColor, NSColor NotSelectedColor, NSColor SelectedSecondaryColor, NSColor NotSelectedSecondaryColor);
    /// <summary>
    /// Expression-bodied, so a new dictionary is built on every access.
    /// </summary>
    private Dictionary<string, ColorPallete> Colors => new() {
        { "Light", new ColorPallete(NSColor.Black, NSColor.Black, NSColor.DarkGray, NSColor.SecondaryLabel) },
        { "Dark", new ColorPallete(NSColor.White, NSColor.White, NSColor.LightGray, NSColor.LightGray) }
    };
    private static readonly NSString TextColorBinding = new("textColor");
    /// <summary>
    /// Keyed by text field; each entry holds either the field's original color or its textColor
    /// binding, never both.
    /// </summary>
    private readonly Dictionary<NSObject, OriginalTextColor> _originalControlColors = [];

    public GrayRowView() { }
    public GrayRowView(NSCoder coder) : base(coder) { }
    public GrayRowView(CGRect frameRect) : base(frameRect) { }
    protected GrayRowView(NSObjectFlag t) : base(t) { }
    protected internal GrayRowView(NativeHandle handle) : base(handle) { }
    public override bool Selected {
        get => base.Selected;
        set {
            base.Selected = value;
            UpdateTextColor(this);
        }
    }
    public override void ViewDidChangeEffectiveAppearance() {
        // Recolors before the base call, using the palette for the new appearance.
        UpdateTextColor(this);
        base.ViewDidChangeEffectiveAppearance();
    }
    public override void DrawSelection(CGRect dirtyRect) {
        // The default implementation is drawing a blue rectangle overlay, we aren't interested in drawing a color over this view
        // So we fill the complete content area with NSColor.Clear before drawing the rounded selection
        NSColor.Clear.SetFill();
        NSBezierPath.FillRect(Bounds);
        // Insets 10 points on each side horizontally, then fills a rectangle with 5-point rounded
        // corners.
        CGRect insetRect = Bounds.Inset(10, 0);
        NSColor.UnemphasizedSelectedContentBackground.SetStroke();
        NSColor.UnemphasizedSelectedContentBackground.SetFill();
        using var path = NSBezierPath.FromRoundedRect(insetRect, 5, 5);
        path.Fill();
    }
    private void UpdateTextColor(NSView view) {
        string appearanceName = Utils.IsDarkAppearance() ? "Dark" : "Light";
        // Falls back to the first palette if the appearance key is not found.
        if (!Colors.TryGetValue(appearanceName, out var selectedColors)) {
            // Default to the first item
            selectedColors = Colors.First().Value;
        }
        UpdateAllTextFieldsColors(view, selectedColors);
    }
    public override void DidAddSubview(NSView subview) {
        base.DidAddSubview(subview);
        // Walks only the new subview's tree, so fields added later still match the row's selection
        // state.
        UpdateTextColor(subview);
    }
    private void UpdateAllTextFieldsColors(NSView view, ColorPallete colors) {
        if (view is NSTextField textField) {
            // Saves the original only once, so a later recolor never overwrites it.
            if (!_originalControlColors.ContainsKey(view)) {
                SaveOriginalColor(textField);
            }
            if (Selected) {
                UpdateTextFieldColor(textField, colors);
            } else {
                RestoreOriginalTextFieldColor(textField);
            }
        }
        foreach (NSView subview in view.Subviews) {
            UpdateAllTextFieldsColors(subview, colors);
        }
    }
    private void UpdateTextFieldColor(NSTextField textField, ColorPallete colors) {
        // Unbind text to be able to set the color, we are taking care of updating the value manually
        textField.Unbind(TextColorBinding);
        // A field counts as secondary if it is currently SecondaryLabel or was tagged earlier.
        // Example: in dark mode a SecondaryLabel field becomes LightGray and gets tag 1, and on
        // the next update the tag alone keeps it secondary.
        bool isSecondaryColor = textField.TextColor == NSColor.SecondaryLabel || textField.Tag == SecondaryLabelTag;
        textField.TextColor = isSecondaryColor ? colors.SelectedSecondaryColor : colors.SelectedColor;
        if (isSecondaryColor) {
            textField.Tag = SecondaryLabelTag;
        }
    }
    private void RestoreOriginalTextFieldColor(NSTextField textField) {
        // The indexer needs an entry; UpdateAllTextFieldsColors saves one before it calls this.
        var originalValue = _originalControlColors[textField];
        if (originalValue.BindingInfo != null) {
            // Rebinding restores the live textColor binding that UpdateTextFieldColor removed.
            textField.Bind(originalValue.BindingInfo.Binding, originalValue.BindingInfo.Observable, originalValue.BindingInfo.KeyPath, originalValue.BindingInfo.Options);
        } else {
            textField.TextColor = originalValue.OriginalColor;
        }
    }
    private void SaveOriginalColor(NSTextField textField) {
        var bindingInformation = textField.GetBindingInfo(TextColorBinding);
        if (bindingInformation != null) {
            // Rebuilds the binding from the observed object, the key path and the options in the
            // binding-info dictionary.
            var info = new BindingInfo(bindingInformation["NSObservedObject"], TextColorBinding, bindingInformation["NSObservedKeyPath"].ToString()!, (NSDictionary)bindingInformation["NSOptions"]!);
            _originalControlColors.Add(textField, new OriginalTextColor(null, info));
        } else {
            _originalControlColors.Add(textField, new OriginalTextColor(textField.TextColor, null));
        }
    }
}
