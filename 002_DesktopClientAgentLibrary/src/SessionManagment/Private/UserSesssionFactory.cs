using Autofac;
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.SessionManagment.Private
{
    /// <summary>
    /// Creates each user session in its own Autofac child scope, so the per-user services live and
    /// die with that session.
    /// </summary>
    internal class UserSesssionFactory
    {
        private readonly ILifetimeScope _lifetimeScope;

        public UserSesssionFactory(ILifetimeScope lifetimeScope)
        {
            _lifetimeScope = lifetimeScope;
        }

        public async Task<PrivateUserSession> CreateAsync(User user, LoginMethods loggedBy)
        {
            // Create a new scope for a new user session.
            ILifetimeScope userSessionScope = _lifetimeScope.BeginLifetimeScope(builder =>
            {
                // Register user object as a singleton for everything resolved inside this scope.
                builder.RegisterInstance(user);
            });

            try
            {
                // loggedBy is passed as a typed parameter because LoginMethods is not registered
                // in the container.
                PrivateUserSession userSession = userSessionScope.Resolve<PrivateUserSession>(new TypedParameter(typeof(LoginMethods), loggedBy));
                // The scope is still owned here while InitializeAsync runs, so a failure falls
                // through to the catch that disposes it.
                await userSession.InitializeAsync();

                // When it ends, dispose the scope,
                userSession.SessionEnded += (o, e) =>
                {
                    // The scope owns the session and its repositories; disposing it when the
                    // session ends releases them all.
                    userSessionScope.Dispose();
                };

                return userSession;
            }
            catch (Exception)
            {
                // Or dispose the scope, when exception happens.
                userSessionScope.Dispose();
                throw;
            }
        }
    }
}
