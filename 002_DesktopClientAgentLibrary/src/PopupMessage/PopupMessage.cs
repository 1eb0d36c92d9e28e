/*
 * Immutable popup message holding a type, title and text, all set once by the constructor without
 * validation.
 */
namespace DesktopClient.Agent.Library.PopupMessage
{
    public class PopupMessage
    {
        public PopupMessageType Type { get; }

        public string Title { get; }

        public string Text { get; }

        public PopupMessage(PopupMessageType type, string title, string text)
        {
            Type = type;
            Title = title;
            Text = text;
        }
    }
}
