namespace DesktopClient.Agent.Win.UiWindows
{
    /// <summary>
    /// Dialog types to show.
    /// </summary>
    public enum DialogType
    {
        /// <summary>
        /// Information message to show information in dialog.
        /// </summary>
        Information,
        /// <summary>
        /// Warning message to show warning in dialog.
        /// </summary>
        Warning,
        /// <summary>
        /// Error message to show error in dialog.
        /// </summary>
        Error
    }
}
