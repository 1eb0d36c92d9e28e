/*
 * Event data for the end of a favourite change, carrying the exception if it failed.
 */
using System;
using System.Runtime.Versioning;

namespace DesktopClient.Agent.Mac.Control;

public class FavouriteChangedFinishedEventArgs : EventArgs
{
    /// <summary>
    /// Null when the parameterless constructor was used.
    /// </summary>
    public Exception Exception { get; }

    public FavouriteChangedFinishedEventArgs() 
    {
    }

    public FavouriteChangedFinishedEventArgs(Exception ex)
    {
        Exception = ex;
    }
}
