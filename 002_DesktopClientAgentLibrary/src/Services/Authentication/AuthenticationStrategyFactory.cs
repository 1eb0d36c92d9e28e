/*
 * Creates the authentication strategy for the current ClientMode, resolving it from a fresh child
 * lifetime scope. Each call to Create disposes the previous child scope first, so only the latest
 * strategy's scope stays open. Any mode other than public or private throws
 * InvalidOperationException.
 */
using Autofac;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Models;
using Microsoft.Extensions.Options;
using System;

namespace DesktopClient.Agent.Library.Services.Authentication
{
    public class AuthenticationStrategyFactory
    {
        private readonly IOptionsMonitor<GeneralOptions> _options;
        private readonly ILifetimeScope _lifetimeScope;
        private ILifetimeScope? _strategyScope;

        public AuthenticationStrategyFactory(IOptionsMonitor<GeneralOptions> options, ILifetimeScope lifetimeScope)
        {
            _options = options;
            _lifetimeScope = lifetimeScope;
        }

        public AuthenticationStrategy Create()
        {
            _strategyScope?.Dispose();
            _strategyScope = _lifetimeScope.BeginLifetimeScope();

            return _options.CurrentValue.ClientMode switch
            {
                ClientMode.PublicClientMode => _strategyScope.Resolve<PublicClientModeStrategy>(),
                ClientMode.PrivateClientMode => _strategyScope.Resolve<PrivateClientModeStrategy>(),
                _ => throw new InvalidOperationException()
            };
        }
    }
}
