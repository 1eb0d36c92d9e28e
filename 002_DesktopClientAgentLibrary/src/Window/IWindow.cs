/*
 * Minimal window contract: Show it, then learn through WindowClosed when it closes.
 */
using System;

namespace DesktopClient.Agent.Library.Window;

public interface IWindow
{
    void Show();

    event EventHandler WindowClosed;
}
