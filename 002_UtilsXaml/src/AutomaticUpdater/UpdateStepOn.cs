namespace Utils.Xaml.AutomaticUpdater;

/// <summary>
/// The updater step the status control colours (UpdateStepToColorConverter). This is the updater
/// version these controls were written for; Utils.Common.AutomaticUpdater has another.
/// </summary>
public enum UpdateStepOn
{
    Disabled,
    Prepare,
    Checking,
    Downloading,
    Extracting,
    Installing,
    Ready,
    Stopping,
    Stopped
}
