/*
 * Exception type for a case that has no template defined.
 */
namespace DesktopClient.Agent.Win.UiWindows;

public class UndefinedTemplateException : Exception
{
    public UndefinedTemplateException()
    { }

    public UndefinedTemplateException(string message) : base(message)
    { }
}
