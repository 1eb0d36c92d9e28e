/*
 * A text field that, after each edit, strips any non-digit characters and writes the cleaned text
 * back to whatever its "value" binding points at.
 */
using System;
using System.Linq;

using AppKit;

using Foundation;

using ObjCRuntime;

namespace DesktopClient.Agent.Mac.UiControls;

[Register("NumberTextField")]
public class NumberTextField : NSTextField {
    private string? _bindKeyPathForValue;
    private NSObject? _observableObject;

    protected internal NumberTextField(nint handle) : base(handle) {
        Changed += NumberTextField_Changed;
    }

    /// <summary>
    /// Remembers the observed object and key path of the "value" binding so cleaned text can be
    /// written back to it.
    /// </summary>
    public override void Bind(NSString binding, NSObject observable, string keyPath, NSDictionary? options) {
        base.Bind(binding, observable, keyPath, options);

        if ((string)binding == "value") {
            _bindKeyPathForValue = keyPath;
            _observableObject = observable;
        }
    }

    private void NumberTextField_Changed(object? sender, EventArgs e) {
        // Example: "12a3" is not valid, so it becomes "123". Empty or all-digit text is left
        // unchanged.
        if (!IsPartialStringValid(StringValue, out string newString)) {
            StringValue = newString;
            if (_bindKeyPathForValue != null) {
                // Writes the cleaned text to the bound key path as well, so the model holds the
                // same digits as the field.
                _observableObject!.SetValueForKeyPath(new NSString(StringValue), new NSString(_bindKeyPathForValue));
            }
        }
    }

    private bool IsPartialStringValid(string partialString, out string newString) {
        newString = partialString;

        if (partialString.Length == 0) {
            return true;
        }
        // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
        if (partialString.All(char.IsDigit)) {
            return true;
        }

        newString = new string(partialString.Where(char.IsDigit).ToArray());

        return false;
    }
}
