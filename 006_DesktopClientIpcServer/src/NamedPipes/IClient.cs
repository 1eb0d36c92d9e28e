/*
 * A connected client that can be sent messages, identified by a Guid and carrying a user name.
 */
using DesktopClient.Ipc.Common;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

namespace DesktopClient.Ipc.Server.NamedPipes
{
    public interface IClient : DesktopClient.Ipc.Common.Services.IIpcSender
    {
        public Guid Guid { get; }
        public string UserName { get; }
    }
}
