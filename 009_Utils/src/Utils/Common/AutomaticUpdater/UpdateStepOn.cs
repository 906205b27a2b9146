namespace Utils.Common.AutomaticUpdater
{
    /// <summary>
    /// Automatic Update Step
    /// </summary>
    public enum UpdateStepOn
    {
        /// <summary>
        /// Idle
        /// </summary>
        Nothing,

        Checking,

        UpdateAvailable,

        DownloadingUpdate,

        UpdateDownloaded,

        ExtractingUpdate,

        UpdateReadyToInstall,

        /// <summary>
        /// Failed is fixed at 10 and UpdaterFailed is 11, so steps added earlier never shift them.
        /// </summary>
        Failed = 10, //Any of up steps failed

        UpdaterFailed
    }
}
