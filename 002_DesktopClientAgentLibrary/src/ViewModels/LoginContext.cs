/*
 * Login context for a full sign-in that stores the user session handed over at the end of login
 * and then sets the shared finish event. Whoever awaits that event can then read UserSession; the
 * AuthenticationResult argument is not kept.
 */
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.SessionManagment;

namespace DesktopClient.Agent.Library.ViewModels
{
    public class LoginContext : LoginContextBase
    {
        public UserSession UserSession { get; private set; }

        public LoginContext(Nito.AsyncEx.AsyncManualResetEvent asyncManualFinishedEvent, System.Threading.CancellationToken ct) : base(asyncManualFinishedEvent, ct)
        {
        }

        public override void FinishLoginProcess(UserSession userSession, AuthenticationResult authResult)
        {
            UserSession = userSession;

            FinishEvent.Set();
        }
    }
}
