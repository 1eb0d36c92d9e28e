/*
 * Registered under its class name; converts the string value to upper case using the current
 * culture, and a null value skips the conversion.
 */
using Foundation;

namespace DesktopClient.Agent.Mac.ValueTranformers;

public class UpperStringTransformer : NSValueTransformer
{
    public static new void Initialize()
    {
        SetValueTransformer(new UpperStringTransformer(), nameof(UpperStringTransformer));
    }

    public override NSObject TransformedValue(NSObject value)
    {
        return NSObject.FromObject(((string)(NSString)value)?.ToUpper());
    }
}
