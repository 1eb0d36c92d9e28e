using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac;

public class ViewController : NSViewController
{
    /// <summary>
    /// Used when the native side creates the managed wrapper for an existing object.
    /// </summary>
    protected ViewController(ObjCRuntime.NativeHandle handle) : base(handle)
    {
        // This constructor is required if the view controller is loaded from a xib or a storyboard.
        // Do not put any initialization here, use ViewDidLoad instead.
    }

    public override NSObject RepresentedObject
    {
        get => base.RepresentedObject;
        set => base.RepresentedObject = value;
    }
}
