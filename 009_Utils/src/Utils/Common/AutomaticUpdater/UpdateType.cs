namespace Utils.Common.AutomaticUpdater
{
    /// <summary>
    /// The type of automatic update.
    /// </summary>
    public enum UpdateType
    {
        /// <summary>
        /// Checks for update and if it exists, asks user and then downloads and installs it.
        /// </summary>
        Automatic,

        /// <summary>
        /// Checks for update and if it exists, it downloads it and at the end asks user for install.
        /// </summary>
        CheckAndDownload,

        /// <summary>
        /// Checks for update and if it exists, notifies user for it via <see cref="BeforeHandler"/>. You decide what to do after that.
        /// </summary>
        OnlyCheck,

        /// <summary>
        /// To stop the process after one of <see cref="BeforeHandler"/> calls.
        /// </summary>
        DoNothing
    }
}
