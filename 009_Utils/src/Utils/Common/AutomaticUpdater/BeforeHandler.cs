namespace Utils.Common.AutomaticUpdater
{
    /// <summary>
    /// Called during the various steps(<see cref="UpdateStepOn"/>) of the automatic update checking and installing.
    /// </summary>
    /// <param name="sender">Program that is using AutoUpdater</param>
    /// <param name="e">Arguments containing information about the step</param>
    public delegate void BeforeHandler(object sender, BeforeArgs e);
}
