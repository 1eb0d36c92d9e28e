/*
 * Event data with a settable Handled flag and an optional exception.
 */
namespace DesktopClient.Agent.Library.Services.Authentication;

public class ReauthenticationUserRequiredEventArgs : EventArgs
{
    public bool Handled { get; set; }
    public Exception? Exception { get; init; }
}
