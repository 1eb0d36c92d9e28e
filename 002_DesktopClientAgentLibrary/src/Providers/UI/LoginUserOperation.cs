/*
 * Login operation that asks the login provider to sign the user in and keeps the resulting
 * session. RunAsync reports success only when a non-null session comes back. Any exception is
 * logged and reported as failure, not rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Shared.Events;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Providers.UI;

public sealed class LoginUserOperation : LoginBaseOperation
{
    private readonly ILogger _logger;
    private readonly ILoginProvider _loginProvider;

    /// <summary>
    /// Result user session
    /// </summary>
    public UserSession UserSession { get; private set; }
    public override string Name => "LoginUser"; // logging&telemetry 
    public override string TranslatedName { get; }

    public LoginUserOperation(
        ILogger<LoginUserOperation> logger
        , ILoginProvider loginProvider
        , ITranslationProvider translationProvider
        , IEventBus eventBus
        , RequestOptions requestOptions) : base(logger, translationProvider, eventBus, requestOptions)
    {
        _logger = logger;
        _loginProvider = loginProvider;
        // The display name comes from the translation key once, at construction time.
        TranslatedName = translationProvider.GetTranslation("Operation.LoginUser");
    }

    public override async Task<bool> RunAsync(CancellationToken ct)
    {
        // Links the caller's token with the operation's own Cts, so cancelling either one aborts
        // the login request.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, Cts.Token);
        try
        {
            // Assigned even when null, so after a failed attempt UserSession no longer holds an
            // earlier session.
            UserSession = await _loginProvider.RequestUserToLoginAsync(Options, linkedCts.Token);

            return UserSession != null;
        }
        catch (Exception ex)
        {
            // Cancellation also ends up here, so callers get false and cannot tell a cancelled
            // login from a failed one.
            _logger.LogError(ex, "Login failed");
            return false;
        }
    }
}
