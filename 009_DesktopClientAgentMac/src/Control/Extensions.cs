using Foundation;


namespace DesktopClient.Agent.Mac.Control;

public static class Extensions
{
    /// <summary>
    /// Returns localized text from NSBundle, you don't need to pass any parameteters just assign the result to the <b>UIControl.Title</b> or <b>UILabel.Text</b>
    /// </summary>
    /// <param name="key">The key Identifying the value in the strings table. You should make this string unique; it cannot be an empty string.</param>
    /// <returns>Text value or the the original <paramref name="key"/></returns>
    public static string Translate(this string key)
    {
        // An empty table name looks in the default strings table; when the key has no entry the
        // key itself is returned.
        return NSBundle.MainBundle.GetLocalizedString(key, string.Empty);
    }
}
