/*
 * Runs a synchronous or asynchronous callback on the UI thread, awaitably.
 */
using System;
using System.Threading.Tasks;

namespace DesktopClient.Agent.Library.Providers;

public interface IUiThreadProvider
{
    Task InvokeAsync(Func<Task> callback);
    Task InvokeAsync(Action callback);
}
