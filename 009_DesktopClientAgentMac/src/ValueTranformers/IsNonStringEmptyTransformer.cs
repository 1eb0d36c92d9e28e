/*
 * Registered under its class name; returns boolean true when the string value has text, and false
 * when it is null or empty.
 */
using Foundation;

namespace DesktopClient.Agent.Mac.ValueTranformers;

public class IsNonStringEmptyTransformer : NSValueTransformer
{
    public static new void Initialize()
    {
        SetValueTransformer(new IsNonStringEmptyTransformer(), nameof(IsNonStringEmptyTransformer));
    }

    public override NSObject TransformedValue(NSObject value)
    {
        return NSObject.FromObject(!string.IsNullOrEmpty((NSString)value));
    }
}
