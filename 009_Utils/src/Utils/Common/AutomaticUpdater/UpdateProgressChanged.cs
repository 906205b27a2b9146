namespace Utils.Common.AutomaticUpdater
{
    /// <summary>
    /// Update Progress Changed Handler.
    /// </summary>
    /// <param name="sender">Program that is using AutoUpdater</param>
    /// <param name="progress">Progress of the update</param>
    public delegate void UpdateProgressChanged(object sender, int progress);
}
