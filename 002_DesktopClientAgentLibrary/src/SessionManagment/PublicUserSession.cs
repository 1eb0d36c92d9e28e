using DesktopClient.Agent.Library.Persistence;
using DesktopClient.Agent.Library.SessionManagment.Repository;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Security.OAuth2;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.SessionManagment;

/// <summary>
/// Represents an user session for a user that is logged by an Smart Card.
/// This user session is closed when no more jobs are detected. See <see cref="AutoLogouter" />.
/// </summary>
public class PublicUserSession : UserSession
{
	private readonly AutoLogouter _autoLogouter;

	public PublicUserSession(ILogger<PublicUserSession> logger,
							 User user,
							 RestClientApiV3PrintServer restClientApiV3PrintServer,
							 IUserJobsRepository jobsRepository,
							 IUserQueuesRepository userQueueRepository,
							 IUserAccountsRepository userAccountRepository,
							 IUserProjectsRepository projectsRepository,
							 IUserPrintersRepository userPrintersRepository,
							 IOptionsSnapshot<UserSessionOptions> options,
							 AutoLogouter autoLogouter,
							 ITokenManager<RestClientApiV3PrintServer> tokenManager,
							 UserProfileStorage profileStorage,
							 LoginMethods loggedBy)
		: base(logger, user, tokenManager, restClientApiV3PrintServer, jobsRepository, userQueueRepository,
			   userAccountRepository, projectsRepository, userPrintersRepository, profileStorage, options, loggedBy)
	{
		_autoLogouter = autoLogouter;
	}

	public override async Task InitializeAsync(CancellationToken ct = default)
	{
		await base.InitializeAsync(ct).ConfigureAwait(false);
		// The logout tracker starts only after the base session has initialized. From then on, the
		// session can end itself through the tracker's timeout or when all jobs are done.
		await _autoLogouter.InitializeAsync().ConfigureAwait(false);
	}

	/// <summary>
	/// Gets the rights of the user for the opened user session.
	/// </summary>
	/// <param name="ct"><see cref="CancellationToken"/> to cancel the operation.</param>
	/// <returns>The rights of the <see cref="User"/> for this session.</returns>
	protected override async Task<Rights> GetUserRightsAsync(CancellationToken ct = default)
	{
		var token = await _tokenManager.GetTokenAsync(TokenType.AccessToken, ct).ConfigureAwait(false);
		Rights userRights = ScopeRightsParser.Parse(token.Scope);

		// Card sessions get SeeOwnJobs only when the scope includes Print and nothing otherwise;
		// every other scope right is dropped.
		return userRights.HasFlag(Rights.Print)
			? Rights.SeeOwnJobs
			: Rights.None;
	}
}
