/*
 * Contract for a window that is reset with new data and raises an event when its work finishes.
 */
using System;

namespace DesktopClient.Agent.Win.UiWindows
{
    internal interface IReusableWindow
    {
        event EventHandler WorkFinished;

        /// <summary>
        /// The data is untyped, so each implementer must cast it to what it expects.
        /// </summary>
        void Reinitialize(object data);
    }
}
