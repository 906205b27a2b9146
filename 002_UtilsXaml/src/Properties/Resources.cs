/*
 * Provides the auto-updater status texts as static properties, each looked up by key on every
 * read. All lookups go through one lazily created ResourceManager over the assembly's
 * "Utils.Xaml.Properties.Resources" resources, using Culture.
 */
namespace Utils.Xaml.Properties
{
    /// <summary>
    /// Texts of the auto-updater controls (Resources.resx).
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Null until ResourceManager is first read, then reused by every text property.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// The base name must match the embedded resource's full name, or GetString throws
        /// MissingManifestResourceException.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager =>
            resourceMan ??= new global::System.Resources.ResourceManager("Utils.Xaml.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// Null by default, so lookups use the current thread's UI culture; setting it changes
        /// every text below.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        /// A key missing from the resources yields null rather than an exception.
        /// </summary>
        internal static string CheckingUpdates => ResourceManager.GetString("CheckingUpdates", Culture);

        internal static string LatestVersion => ResourceManager.GetString("LatestVersion", Culture);

        internal static string UpdateAvailable => ResourceManager.GetString("UpdateAvailable", Culture);

        internal static string DownloadingUpdates => ResourceManager.GetString("DownloadingUpdates", Culture);

        internal static string ExtractingUpdates => ResourceManager.GetString("ExtractingUpdates", Culture);

        internal static string InstallingUpdates => ResourceManager.GetString("InstallingUpdates", Culture);

        internal static string FailedCheckForUpdates => ResourceManager.GetString("FailedCheckForUpdates", Culture);

        internal static string FailedInstallUpdates => ResourceManager.GetString("FailedInstallUpdates", Culture);

        internal static string ReadyToBeInstalled => ResourceManager.GetString("ReadyToBeInstalled", Culture);

        internal static string Updated => ResourceManager.GetString("Updated", Culture);
    }
}
