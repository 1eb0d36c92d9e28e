namespace DesktopClient.Agent.Library.Providers.Authentication;

using System.Net;
using DesktopClient.Shared.Providers;

/// <summary>
/// The page the system browser shows when the sign-in redirect carries an error.
/// </summary>
public static class AuthenticationErrorPage
{
    public static string Create(ITranslationProvider translationProvider, string errorDescription)
    {
        var title = translationProvider.GetTranslation(WellKnownTranslationKeys.SystemBrowserFailedTitle);
        var detail = string.Format(translationProvider.GetTranslation(WellKnownTranslationKeys.SystemBrowserFailedDetail), WebUtility.HtmlEncode(errorDescription));

        return $$"""

<!DOCTYPE html>
<html>
<head>
    <meta charset="utf-8" />
    <meta http-equiv="X-UA-Compatible" content="IE=edge">
    <title>{{title}}</title>
    <meta name="viewport" content="width=device-width, initial-scale=1">
    <style> 
        body { font-family: -apple-system, BlinkMacSystemFont, 'Segoe UI', Roboto, Helvetica, Arial, sans-serif, 'Apple Color Emoji', 'Segoe UI Emoji', 'Segoe UI Symbol'; display: flex; justify-content: center; align-items: center; height: 100vh; margin: 0; background-color: #f0f2f5; color: #333; }
        .container { text-align: center; padding: 40px; border-radius: 12px; background-color: #ffffff; box-shadow: 0 4px 20px rgba(0, 0, 0, 0.1); }
        .icon { color: #dc3545; width: 70px; height: 70px; margin-bottom: 10px; }
        h1 { font-size: 24px; margin-top: 0; margin-bottom: 10px; }
        p { font-size: 16px; color: #666; }
    </style>
</head>
<body>
    <div class="container">
        <svg class="icon" xmlns="http://www.w3.org/2000/svg" fill="none" viewBox="0 0 24 24" stroke="currentColor">
            <path stroke-linecap="round" stroke-linejoin="round" stroke-width="2" d="M10 14l2-2m0 0l2-2m-2 2l-2-2m2 2l2 2m7-2a9 9 0 11-18 0 9 9 0 0118 0z" />
        </svg>
        <h1>{{title}}</h1>
        <p>{{detail}}</p>
    </div>
</body>
</html>
""";
    }
}
