namespace Utils.Common.AutomaticUpdater
{
    /// <summary>
    /// Used to tell if Auto Updater successfully finished downloading and extracting an update or it failled.
    /// </summary>
    public enum AutoUpdaterStatus
    {
        /// <summary>
        /// Didn't make any changes.
        /// </summary>
        Nothing,

        /// <summary>
        /// Update of the application succeeded.
        /// </summary>
        UpdateSucceeded,

        /// <summary>
        /// Update of the application failed.
        /// </summary>
        UpdateFailed
    }
}
