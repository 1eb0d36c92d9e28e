/*
 * Builds JobInteractionViewModel instances by holding the shared services once and passing them
 * into the view model's own async creation method. Each call also supplies a logger typed for that
 * view model and the user session taken from UserSessionManager. The factory keeps no other state
 * and does nothing besides this forwarding.
 */
using System.Threading.Tasks;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Providers.UserErrorProviders;
using DesktopClient.Agent.Library.SessionManagment;
using DesktopClient.Agent.Library.Utils;
using DesktopClient.Shared.RestApi;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.ViewModels;

public class JobInteractionViewModelFactory
{
    private readonly ILoggerFactory _loggerFactory;
    private readonly IUiThreadProvider _uiThreadProvider;
    private readonly RestClientApiV3PrintServer _restApiClient;
    private readonly AccountFormatter _accountFormatter;
    private readonly UserSessionManager _userSessionManager;
    private readonly Services.ServerConfigService _serverConfigService;
    private readonly InteractionUserErrorProvider _interactionUserErrorProvider;

    public JobInteractionViewModelFactory(ILoggerFactory loggerFactory, IUiThreadProvider uiThreadProvider, RestClientApiV3PrintServer restApiClient, AccountFormatter accountFormatter, UserSessionManager userSessionManager, Services.ServerConfigService serverConfigService, InteractionUserErrorProvider interactionUserErrorProvider)
    {
        _loggerFactory = loggerFactory;
        _uiThreadProvider = uiThreadProvider;
        _restApiClient = restApiClient;
        _accountFormatter = accountFormatter;
        _userSessionManager = userSessionManager;
        _serverConfigService = serverConfigService;
        _interactionUserErrorProvider = interactionUserErrorProvider;
    }

    /// <summary>
    /// The user session is read from UserSessionManager at each call rather than stored in the
    /// constructor, so every view model gets the session that is current when it is created. The
    /// task returned by JobInteractionViewModel.CreateAsync is passed back unchanged, so any
    /// failure surfaces when the caller awaits it.
    /// </summary>
    public Task<JobInteractionViewModel> CreateAsync(Shared.RestApi.Models.Jobs.Job job, bool external)
    {
        return JobInteractionViewModel.CreateAsync(_loggerFactory.CreateLogger<JobInteractionViewModel>(), _uiThreadProvider, _restApiClient, _accountFormatter, _serverConfigService, _interactionUserErrorProvider, _userSessionManager.UserSession, job, external);
    }
}
