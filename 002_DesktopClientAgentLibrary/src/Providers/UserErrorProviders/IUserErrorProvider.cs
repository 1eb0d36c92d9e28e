namespace DesktopClient.Agent.Library.Providers.UserErrorProviders;

/// <summary>
/// Marks the classes that turn a failed user action into an error message; LibraryModule
/// registers them by this interface.
/// </summary>
public interface IUserErrorProvider
{
}
