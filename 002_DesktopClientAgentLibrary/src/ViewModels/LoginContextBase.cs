/*
 * Holds the state shared by one login attempt: a cancellation token and an async manual-reset
 * event. A subclass stores its result in FinishLoginProcess and sets FinishEvent, which releases
 * every task awaiting that event.
 */
using System.Threading;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.SessionManagment;
using Nito.AsyncEx;

namespace DesktopClient.Agent.Library.ViewModels;

public abstract class LoginContextBase
{
    public CancellationToken CancellationToken { get; }

    public abstract void FinishLoginProcess(UserSession userSession, AuthenticationResult authResult);

    public AsyncManualResetEvent FinishEvent { get; }

    protected LoginContextBase(AsyncManualResetEvent asyncManualFinishedEvent, CancellationToken ct)
    {
        CancellationToken = ct;
        FinishEvent = asyncManualFinishedEvent;
    }
}
