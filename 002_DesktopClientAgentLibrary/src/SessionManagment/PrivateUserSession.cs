/*
 * Provides the default session for a user who logged in with credentials, on top of the shared
 * UserSession base. Every property change on the stored user profile is written back at once.
 * Initialization finishes the base setup, loads the user's printers and starts the driver update
 * in the background. Rights come from the access token's scope, with SeeOwnJobs always added.
 * Disposal clears the stored profile before the base class is disposed.
 */
using DesktopClient.Agent.Library.Persistence;
using DesktopClient.Agent.Library.PrinterManagment;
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
/// Represents an user session for a user that is logged by setting credentials.
/// It is the default (non interactive) session.
/// </summary>
public class PrivateUserSession : UserSession
{
	public readonly IPrinterDriverConfigUpdateListener PrinterDriverConfigUpdateListener;

	private readonly IPrinterDriverConfigurator _printerDriverConfigurator;

	private bool disposedValue;

	public PrivateUserSession(ILogger<PrivateUserSession> logger,
							User user,
							RestClientApiV3PrintServer restClientApiV3PrintServer,
							IUserJobsRepository jobsRepository,
							IUserQueuesRepository userQueueRepository,
							IUserAccountsRepository userAccountRepository,
							IUserProjectsRepository projectsRepository,
							IUserPrintersRepository userPrintersRepository,
							IPrinterDriverConfigUpdateListener printerDriverConfigUpdateListener,
							IOptionsSnapshot<UserSessionOptions> options,
							ITokenManager<RestClientApiV3PrintServer> tokenManager,
							UserProfileStorage profileStorage,
							IPrinterDriverConfigurator printerDriverConfigurator,
							LoginMethods loggedBy)
		: base(logger, user, tokenManager, restClientApiV3PrintServer, jobsRepository, userQueueRepository,
			   userAccountRepository, projectsRepository, userPrintersRepository, profileStorage, options, loggedBy)
	{
		PrinterDriverConfigUpdateListener = printerDriverConfigUpdateListener;
		_printerDriverConfigurator = printerDriverConfigurator;

		// Every property change persists the whole profile immediately, so nothing is held back
		// for a later save.
		ProfileStorage.Value.PropertyChanged += OnProfileStoragePropertyChanged;
	}

	private void OnProfileStoragePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) => ProfileStorage.Persist();

	public override async Task InitializeAsync(CancellationToken ct = default)
	{
		await base.InitializeAsync(ct).ConfigureAwait(false);

		var printers = await PrintersRepository.GetPrintersAsync().ConfigureAwait(false);
		// Fire-and-forget: InitializeAsync returns without waiting for the driver update, and any
		// exception it throws is not observed here. The token only stops the work from starting if
		// it is already cancelled by then.
		_ = Task.Run(() => _printerDriverConfigurator.UpdatePrintersAsync(printers, true, false), ct);
	}

	/// <summary>
	/// Gets the rights of the user for the opened user session.
	/// </summary>
	/// <param name="ct"><see cref="CancellationToken"/> to cancel the operation.</param>
	/// <returns>The rights of the <see cref="User"/> for this session.</returns>
	protected override async Task<Rights> GetUserRightsAsync(CancellationToken ct = default)
	{
		// The granted scope string of the current access token decides the rights.
		var token = await _tokenManager.GetTokenAsync(TokenType.AccessToken, ct).ConfigureAwait(false);
		Rights userRights = ScopeRightsParser.Parse(token.Scope);

		// SeeOwnJobs is always added, so even a token whose scope grants nothing still yields
		// SeeOwnJobs.
		return userRights | Rights.SeeOwnJobs;
	}

	#region IDisposable
	protected override void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				// The profile is cleared only on the first explicit disposal.
				ProfileStorage.Clear();
			}

			disposedValue = true;
		}

		// The base disposal runs on every call, even when this class has already been disposed.
		base.Dispose(disposing);
	}
	#endregion
}
