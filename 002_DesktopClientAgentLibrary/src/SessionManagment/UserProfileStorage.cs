/*
 * Keeps a UserProfile in secure JSON storage under the name UserProfile, with a default profile
 * that searches by Name using StartsWith.
 */
using DesktopClient.Shared.RestApi.Models;
using Sellerex.Storage;
using Microsoft.Extensions.Logging;

namespace DesktopClient.Agent.Library.SessionManagment;

public class UserProfileStorage : ScopedSecureStorage<UserProfile>
{
	public UserProfileStorage(
		ILogger<UserProfileStorage> logger,
		SecureJsonStorage storage)
		: base(logger, storage, nameof(UserProfile), new UserProfile() { SearchProperty = SearchProperty.Name, SearchMode = SearchMode.StartsWith })
	{
	}
}
