/*
 * Scales an image to a given width, height or both, deriving any missing dimension from the
 * original aspect ratio, and draws it into a new image.
 */
using AppKit;
using CoreGraphics;

// ReSharper disable once CheckNamespace
namespace DesktopClient.Agent.Mac.Extensions;

internal static class NSImageExtensions
{
    public static NSImage Resize(this NSImage original, double? width, double? height)
    {
        var originalSize = original.Size;
        double originalRatio = (double)originalSize.Width / originalSize.Height;

        // Example: a 200x100 original with width 50 and no height gives a ratio of 2 and a height
        // of 25. If both arguments are null, Value throws InvalidOperationException.
        double destinationWidth = (width ?? height * originalRatio).Value;
        double destinationHeight = (height ?? width / originalRatio).Value;
        var destinationImage = new NSImage(new CGSize(destinationWidth, destinationHeight));
        destinationImage.LockFocus();
        // This sets the Size of the original, so the caller's image is changed as a side effect.
        original.Size = new CGSize(destinationWidth, destinationHeight);
        NSGraphicsContext.CurrentContext.ImageInterpolation = NSImageInterpolation.Medium;
        original.Draw(CGPoint.Empty, new CGRect(0, 0,  destinationImage.Size.Width, destinationImage.Size.Height), NSCompositingOperation.Copy, 1);
        destinationImage.UnlockFocus();
        return destinationImage;
    }
}
