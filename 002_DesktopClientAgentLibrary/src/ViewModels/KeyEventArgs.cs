/*
 * Carries one typed character to a key handler, which sets Handled once it consumes that key.
 */
using System;

namespace DesktopClient.Agent.Library.ViewModels;

public class KeyEventArgs : EventArgs
{
    public char Key { get; }

    public bool Handled { get; set; }

    public KeyEventArgs(char Key)
    {
        this.Key = Key;
    }
}
