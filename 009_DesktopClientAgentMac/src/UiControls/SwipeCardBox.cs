/*
 * Box that shows an id-card template image vertically centered and 20 points from its left edge.
 * The image keeps the default tint until Init supplies a color.
 */
using AppKit;
using DesktopClient.Agent.Mac.Extensions;
using Foundation;
using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

[Register(nameof(SwipeCardBox))]
public class SwipeCardBox : NSBox
{
    private readonly NSImageView _imageView;

    public SwipeCardBox(NativeHandle handle) : base(handle)
    {
        var sizedImage = NSImage.ImageNamed("id_card").Resize(null, 16);
        // Template mode lets the ContentTintColor set in Init recolor the image.
        sizedImage.Template = true;
        _imageView = NSImageView.FromImage(sizedImage);
        AddSubview(_imageView);
        _imageView.TranslatesAutoresizingMaskIntoConstraints = false;
        _imageView.CenterYAnchor.ConstraintEqualTo(CenterYAnchor).Active = true;
        _imageView.HeightAnchor.ConstraintEqualTo(HeightAnchor).Active = true;

        AddConstraint(NSLayoutConstraint.Create(_imageView, NSLayoutAttribute.Left,
            NSLayoutRelation.Equal, this, NSLayoutAttribute.Left, 1, 20));
    }

    public void Init(NSColor defaultColor)
    {
        _imageView.ContentTintColor = defaultColor;
    }
}
