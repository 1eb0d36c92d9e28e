/*
 * A named pre-connection check with an integer ExecutionOrder and a CallsAPI flag. It returns a
 * ValidationStateInfo and raises an event when its state changes.
 */
using System;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Services.Connection.PreConnectionChecks;

public interface IConnectionPreCheck
{
    int ExecutionOrder { get; }
    string Name { get; }
    event EventHandler<ValidationStateChangedEventArgs> ValidationStateChanged;

    Task<ValidationStateInfo> Check();
    bool CallsAPI { get; }
}
