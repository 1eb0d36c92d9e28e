/*
 * Value transformer, registered under its class name, that returns boolean true when the value is
 * null, is not an attributed string, or has empty text.
 */
using Foundation;

namespace DesktopClient.Agent.Mac.ValueTranformers;

public class IsEmptyAttributedStringTransformer : NSValueTransformer
{
    public static new void Initialize()
    {
        SetValueTransformer(new IsEmptyAttributedStringTransformer(), nameof(IsEmptyAttributedStringTransformer));
    }

    public override NSObject TransformedValue(NSObject value)
    {
        return NSObject.FromObject(value is not NSAttributedString attributedString || string.IsNullOrEmpty(attributedString.Value));
    }
}
