/*
 * Registered under its class name; returns boolean true when the string value is null or empty,
 * otherwise false.
 */
using Foundation;

namespace DesktopClient.Agent.Mac.ValueTranformers;

public class IsStringEmptyTransformer : NSValueTransformer
{
    public static new void Initialize()
    {
        SetValueTransformer(new IsStringEmptyTransformer(), nameof(IsStringEmptyTransformer));
    }

    public override NSObject TransformedValue(NSObject value)
    {
        return NSObject.FromObject(string.IsNullOrEmpty((NSString)value));
    }
}
