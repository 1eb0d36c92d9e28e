/*
 * Reauthentication operation that first tries the silent authentication providers and, only if
 * they return nothing, asks the user interactively. The last attempt's result stays in
 * ReauthenticationResult, and success means it is non-null. Unlike the login operation, exceptions
 * from either step are not caught here and reach the caller.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Shared.Events;
using DesktopClient.Shared.Providers;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.Providers.UI;

public class ReauthenticationUserOperation : LoginBaseOperation
{
    private readonly ILoginProvider _loginProvider;
    private readonly ISilentAuthenticationProviders _silentAuthenticationProviders;

    /// <summary>
    /// Null if failed
    /// </summary>
    public AuthenticationResult ReauthenticationResult { get; private set; }

    public override string Name => "ReauthenticationUserOperation"; // logging&telemetry
    public override string TranslatedName { get; }

    public ReauthenticationUserOperation(ILogger<ReauthenticationUserOperation> logger
        , ILoginProvider loginProvider
        , ISilentAuthenticationProviders silentAuthenticationProviders
        , ITranslationProvider translationProvider
        , IEventBus eventBus
        , RequestOptions requestOptions) 
        : base(logger, translationProvider, eventBus, requestOptions)
    {
        _loginProvider = loginProvider;
        _silentAuthenticationProviders = silentAuthenticationProviders;
        // The display name comes from a translation key resolved once, at construction time.
        TranslatedName = translationProvider.GetTranslation("Operation.ReauthenticatingUser");
    }

    public override async Task<bool> RunAsync(CancellationToken ct)
    {
        // Either the caller's token or the operation's own Cts cancels both the silent attempt and
        // the interactive attempt.
        using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(ct, Cts.Token);

        ReauthenticationResult = await _silentAuthenticationProviders.TryToAuthenticateSilently(linkedCts.Token);
        // A silent success returns immediately, and no user interaction happens.
        if (ReauthenticationResult != null)
            return true;

        // Overwrites the null silent result, so after this line the property reflects only the
        // interactive attempt.
        ReauthenticationResult = await _loginProvider.RequestUserToReauthenticateAsync(linkedCts.Token);
        return ReauthenticationResult != null;
    }
}
