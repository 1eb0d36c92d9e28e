/*
 * Creates operations, each resolved in its own child lifetime scope that registers that
 * operation's input: printers, a user or request options. Each new operation is announced through
 * OperationCreated before it is returned. Its scope is disposed when the operation raises
 * OperationFinished, so the caller must Dispose the operation to release what was resolved for it.
 */
using Autofac;
using Autofac.Features.OwnedInstances;
using DesktopClient.Agent.Library.Providers.UI;
using DesktopClient.Agent.Library.Services.PrinterProvisioning;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Models;

namespace DesktopClient.Agent.Library.Services.Operations;

public class OperationsFactory
{
    private readonly ILifetimeScope _lifetimeScope;

    public event EventHandler<Operation>? OperationCreated;

    public OperationsFactory(ILifetimeScope lifetimeScope)
    {
        _lifetimeScope = lifetimeScope;
    }

    public Operation CreateConfigurePrintersOperation(IEnumerable<PrinterConfigurationInfo> userPrinters)
    {
        var operationScope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.Register(ctx => userPrinters);
        });

        return ResolveOperation<ConfiguringSystemPrintersOperation>(operationScope);
    }

    public Operation CreateGeneratePinOperation(User user)
    {
        var operationScope = _lifetimeScope.BeginLifetimeScope(container =>
        {
            container.RegisterInstance(user);
        });

        return ResolveOperation<GeneratePinOperation>(operationScope);
    }

    public Operation CreateRefreshClientConfigurationOperation()
    {
        var operationScope = _lifetimeScope.BeginLifetimeScope();
        return ResolveOperation<RefreshClientConfigurationOperation>(operationScope);
    }

    public ReauthenticationUserOperation CreateReauthenticationUserOperation(RequestOptions? requestOptions = null)
    {
        var operationScope = _lifetimeScope.BeginLifetimeScope(builder =>
        {
            // A null argument is replaced by a default RequestOptions, so the operation can always
            // resolve one from its scope.
            builder.RegisterInstance(requestOptions ?? new RequestOptions());
        });
        return ResolveOperation<ReauthenticationUserOperation>(operationScope);
    }

    public LoginUserOperation CreateLoginUserOperation(RequestOptions? loginOptions = null)
    {
        var operationScope = _lifetimeScope.BeginLifetimeScope(builder =>
        {
            builder.RegisterInstance(loginOptions ?? new RequestOptions());
        });

        return ResolveOperation<LoginUserOperation>(operationScope);
    }

    private T ResolveOperation<T>(ILifetimeScope scope) where T : Operation
    {
        // OperationCreated is raised before the scope-disposal handler is attached and before the
        // caller receives the operation, so subscribers see each operation as soon as it is
        // created.
        var owned = scope.Resolve<Owned<T>>();

        OperationCreated?.Invoke(this, owned.Value);
        owned.Value.OperationFinished += (_, _) => scope.Dispose();

        return owned.Value;
    }
}
