namespace Utils.Common.AutomaticUpdater
{
    /// <summary>
    /// Called when the automatic update checking or installing fails.
    /// </summary>
    /// <param name="sender">Program that is using AutoUpdater</param>
    /// <param name="e">Arguments containing information about the failure</param>
    public delegate void FailHandler(object sender, FailArgs e);
}
