/*
 * Two asynchronous hooks, one for first initialization and one for reconnection.
 */
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library;

public interface IAsyncInitializable
{
    Task OnInitializingAsync();
    Task OnReconnectingAsync();
}
