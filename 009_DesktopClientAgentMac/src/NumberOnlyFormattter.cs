/*
 * Restricts text input to digits. Empty or all-digit text is accepted. Anything else is rejected
 * and replaced by its digits only, so typing 12a3 leaves 123.
 */
using Foundation;

namespace DesktopClient.Agent.Mac;

public class NumberOnlyFormattter : NSNumberFormatter
{
    public override bool IsPartialStringValid(string partialString, out string newString, out NSString error)
    {
        newString = partialString;
        error = new NSString(string.Empty);

        // Allow empty input
        if (partialString.Length == 0)
            return true;

        // Accept if only digits
        if (partialString.All(char.IsDigit))
        {
            return true;
        }

        newString = new string(partialString.Where(char.IsDigit).ToArray());
        return false;
    }
}
