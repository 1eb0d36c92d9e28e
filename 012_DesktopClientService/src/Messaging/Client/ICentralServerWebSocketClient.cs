namespace DesktopClient.Service.Messaging.Client
{
    internal interface ICentralServerWebSocketClient : IClient
    {
    }
}
