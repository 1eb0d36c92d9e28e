using DesktopClient.Service.Providers;

namespace DesktopClient.Service.Messaging.Client
{
    internal interface IPrintServerWebSocketClient : IClient, IClientConnectionStateProvider
    {
        new bool IsConnected { get; }

        new event EventHandler ClientConnected;

        new event EventHandler ClientDisconnected;
    }
}
