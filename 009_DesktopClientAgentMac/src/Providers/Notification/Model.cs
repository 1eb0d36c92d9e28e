/*
 * Turns a shared notification into bindable properties for the notification window: the title, a
 * styled body and, for interactive notifications, a flag and the button texts. The body is built
 * by splitting the text on {n} placeholders and putting the nth body parameter in place of each.
 * The position of each substituted value is recorded so it can be shown in bold.
 */
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using DesktopClient.Shared.Models;
using Foundation;
using AppKit;
using Color = System.Drawing.Color;

// ReSharper disable once CheckNamespace
namespace DesktopClient.Agent.Mac.Providers.Notification;

[Register("NotificationModel")]
public class Model : NSObject
{
    // ReSharper disable once InconsistentNaming
    private const string BODY_PARAM_PATTERN = "(\\{\\d+\\})";

    public Model([NotNull] DesktopClient.Shared.Models.Notification notification)
    {
        Title = notification.Title;
        InitializeBody(notification);
        // For a non-interactive notification UserInteractive stays false and both button texts
        // stay null.
        InteractiveNotification interactiveNotification = notification as InteractiveNotification;
        if (interactiveNotification != null)
        {
            UserInteractive = true;
            YesButtonText = interactiveNotification.YesButtonText;
            CancelButtonText = interactiveNotification.CancelButtonText;
        }
    }

    /// <summary>
    /// Creates an <see cref="NSAttributedString"/> from
    /// a string in the form "Testing porpuse with params: {0} and {1}" and
    /// a corrector <see cref="NSDictionary"/> of attributes for the parameters
    /// </summary>
    /// <param name="notification">The Notification from which to extract the body</param>
    private void InitializeBody([NotNull] DesktopClient.Shared.Models.Notification notification)
    {
        // A null or empty body leaves Body null.
        if (string.IsNullOrEmpty(notification.Body))
        {
            return;
        }

        // Example: "Printed {0} on {1}" splits into "Printed ", "{0}", " on ", "{1}" and "". A
        // match that runs past 500 ms throws RegexMatchTimeoutException.
        var parts = System.Text.RegularExpressions.Regex.Split(
            notification.Body, BODY_PARAM_PATTERN, System.Text.RegularExpressions.RegexOptions.None, TimeSpan.FromMilliseconds(500));

        var paramRanges = new List<NSRange>();

        var body = new System.Text.StringBuilder();
        foreach (var part in parts)
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(part, BODY_PARAM_PATTERN))
            {
                // The braces are stripped, so "{12}" gives 12. An index outside BodyParam throws.
                var paramPosition = int.Parse(part.Substring(1, part.Length - 2));

                // The offset is taken before appending, so the range starts where the parameter
                // text begins.
                var paraRangeOffset = body.Length;

                // Add the parameter
                var param = notification.BodyParam[paramPosition];
                body.Append(param);
                // Example: with parameters "Report" and "Office" the body becomes "Printed Report
                // on Office", with ranges (8, 6) and (18, 6) in UTF-16 units, the same units
                // NSString uses.
                paramRanges.Add(new NSRange(paraRangeOffset, param.Length));
            }
            else
            {
                // Add the rest of the body
                body.Append(part);
            }
        }

        var paragraphStyle = new NSMutableParagraphStyle
        {
            Alignment = NSTextAlignment.Justified,
            HyphenationFactor = 1f
        };

        var attributedBody = new NSMutableAttributedString(new NSAttributedString(body.ToString(), foregroundColor:NSColor.Label, paragraphStyle:paragraphStyle));
        // Only the parameter ranges get the bold 12-point font; all text keeps the label color and
        // the justified, hyphenated paragraph style.
        var boldFont = NSFont.BoldSystemFontOfSize(12);
        var attrs = new NSDictionary<NSString, NSObject>(NSStringAttributeKey.Font, boldFont);
        foreach (NSRange range in paramRanges)
        {
            attributedBody.AddAttributes(attrs, range);
        }

        Body = attributedBody;
    }

    [Export("Title")]
    public string Title { get; set; }

    [Export("Body")]
    public NSAttributedString Body { get; set; }

    [Export("UserInteractive")]
    public bool UserInteractive { get; set; }
        
    [Export("YesButtonText")]
    public string YesButtonText { get; set; }
        
    [Export("CancelButtonText")]
    public string CancelButtonText { get; set; }
}
