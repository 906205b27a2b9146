namespace Utils.Xaml.AutomaticUpdater;

/// <summary>
/// What the auto-updater control reports; each value has its text in Properties.Resources.
/// </summary>
public enum AutoUpdaterState
{
    CheckingUpdates,
    LatestVersion,
    UpdateAvailable,
    DownloadingUpdates,
    ExtractingUpdates,
    InstallingUpdates,
    FailedCheckForUpdates,
    FailedInstallUpdates,
    ReadyToBeInstalled,
    Updated
}
