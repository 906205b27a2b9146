namespace Utils.Common.AutomaticUpdater
{
    /// <summary>
    /// Called when an update is installed via the automatic update checking.
    /// </summary>
    /// <param name="sender">Program that is using AutoUpdater</param>
    /// <param name="e">Arguments containing information about the update</param>
    public delegate void SuccessHandler(object sender, SuccessArgs e);
}
