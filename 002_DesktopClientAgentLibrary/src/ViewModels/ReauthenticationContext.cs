/*
 * Login context for reauthentication that keeps only the AuthenticationResult and ignores the user
 * session. It then sets the shared finish event so the caller awaiting it can read the result.
 */
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.SessionManagment;
using System.Threading;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.ViewModels;

public class ReauthenticationContext : LoginContextBase
{
    public AuthenticationResult AuthenticationResult { get; private set; }

    public ReauthenticationContext(AsyncManualResetEvent asyncManualFinishedEvent, CancellationToken ct) : base(asyncManualFinishedEvent, ct)
    {
    }

    public override void FinishLoginProcess(UserSession userSession, AuthenticationResult authResult)
    {
        AuthenticationResult = authResult;

        FinishEvent.Set();
    }
}
