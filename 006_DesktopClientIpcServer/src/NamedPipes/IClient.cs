using DesktopClient.Ipc.Common;
using DesktopClient.Ipc.Common.Format;
using DesktopClient.Ipc.Common.Transport;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;
using Sellerex.DotNet;
using Sellerex.DotNet.Communication;
using Sellerex.DotNet.Integrations.Autofac;

namespace DesktopClient.Ipc.Server
{
    public interface IClient : DesktopClient.Ipc.Common.Services.IIpcSender
    {
        /// <summary>
        /// Identifies the client; the server addresses sends by this value.
        /// </summary>
        public Guid Guid { get; }
        public string UserName { get; }
    }
}
