/*
 * A mutable pair of title and body translation keys that deconstructs as (title, body).
 */
namespace DesktopClient.Service;

internal struct TitleBody(string title, string body)
{
    public string Title { get; set; } = title;
    public string Body { get; set; } = body;

    internal void Deconstruct(out string titleLangKey, out string bodyLangKey)
    {
        titleLangKey = Title;
        bodyLangKey = Body;
    }
}
