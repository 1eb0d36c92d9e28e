/*
 * Client contract that adds connection control and a Connected notification to sending and
 * receiving.
 */
using System;
using DesktopClient.Ipc.Common.Services;

namespace DesktopClient.Ipc.Client;

public interface IClient : IIpcSender, IMessageReceiver
{
    event EventHandler? Connected;

    bool IsConnected { get; }

    void Connect();

    void Disconnect();
}
