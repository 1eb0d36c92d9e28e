/*
 * Exposes a brand's name, an 18-point copy of the bundled app icon and a FullLogo property, which
 * stays unset here, as key-value properties for interface binding.
 */
using AppKit;
using DesktopClient.Agent.Mac.Extensions;
using Foundation;

// ReSharper disable once CheckNamespace
namespace DesktopClient.Agent.Mac.Providers.Notification;

[Register("BrandModel")]
public sealed class BrandModel : NSObject
{
    const string LogoName = @"AppIcon.png";
    private const double LogoSize = 18d;

    [ExportExtended("Logo")]
    public NSImage Logo { get; private set; }

    [ExportExtended("FullLogo")]
    public NSImage FullLogo { get; private set; }

    [ExportExtended("Name")]
    public string Name { get; private set; }

    public BrandModel(string brandName)
    {
        Name = brandName;
        // Copying keeps the resize below from changing the shared named image. If the image is not
        // in the bundle, ImageNamed returns null and Copy throws.
        Logo = (NSImage)NSImage.ImageNamed(LogoName).Copy();
        Logo.Size = new CoreGraphics.CGSize((float)LogoSize, (float)LogoSize);
    }

    protected override void Dispose(bool disposing)
    {
        // Only Logo is disposed here.
        Logo.Dispose();
        base.Dispose(disposing);
    }
}
