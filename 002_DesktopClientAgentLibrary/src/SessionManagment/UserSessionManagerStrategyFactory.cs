/*
 * Builds the session strategy for the current client mode, resolving it from a new child lifetime
 * scope. Each Create first disposes the previous strategy's scope, so only the latest strategy's
 * components stay alive; an unknown mode throws.
 */
using System;
using Autofac;
using DesktopClient.Agent.Library.SessionManagment.Private;
using DesktopClient.Agent.Library.SessionManagment.Public;
using DesktopClient.Shared.Configuration.Options;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Library.SessionManagment;

public class UserSessionManagerStrategyFactory(
    IOptionsMonitor<GeneralOptions> options,
    ILifetimeScope lifetimeScope
)
{
    public ManagerStrategy Create()
    {
        _strategyScope?.Dispose();
        _strategyScope = lifetimeScope.BeginLifetimeScope();

        return options.CurrentValue.ClientMode switch
        {
            Shared.Models.ClientMode.Public =>
                _strategyScope.Resolve<PublicClientModeStrategy>(),
            Shared.Models.ClientMode.Private =>
                _strategyScope.Resolve<PrivateClientModeStrategy>(),
            _ => throw new InvalidOperationException($"Unknown client mode {options.CurrentValue.ClientMode}")
        };
    }

    private ILifetimeScope? _strategyScope;
}
