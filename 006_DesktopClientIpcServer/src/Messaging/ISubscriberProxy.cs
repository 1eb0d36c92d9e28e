/*
 * A one-method contract whose Initialize call starts the implementation's work.
 */
namespace DesktopClient.Ipc.Server.Messaging
{
    public interface ISubscriberProxy
    {
        void Initialize();
    }
}
