/*
 * Code-behind for the updater user control, plus three one-way value converters for bindings. One
 * converter maps an AutoUpdaterState to a localized status message. Another maps an UpdateStepOn
 * to a red, green or dark orange brush. The third turns RTF text into plain text through
 * RtfHelper.ToPlainText. None of them supports ConvertBack.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using Utils.Common.AutomaticUpdater;
using Application = System.Windows.Application;
using Binding = System.Windows.Data.Binding;
using Brushes = System.Windows.Media.Brushes;
using UserControl = System.Windows.Controls.UserControl;


namespace Utils.Xaml.AutomaticUpdater;

public partial class AutoUpdaterControl : UserControl
{
    public AutoUpdaterControl()
    {
        // Loads the control's XAML-defined content; the constructor does nothing else.
        InitializeComponent();
    }
}

/// <summary>
/// Returns the localized resource text for each AutoUpdaterState. A null value returns
/// Binding.DoNothing, so the target keeps its current value. A state with no case throws
/// ArgumentOutOfRangeException.
/// </summary>
internal sealed class AutoUpdaterStateToStringConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return Binding.DoNothing;

        // The cast unboxes, so a non-null value that is not an AutoUpdaterState throws
        // InvalidCastException.
        switch ((AutoUpdaterState)value)
        {
            case AutoUpdaterState.CheckingUpdates:
                return Properties.Resources.CheckingUpdates;
            case AutoUpdaterState.LatestVersion:
                return Properties.Resources.LatestVersion;
            case AutoUpdaterState.UpdateAvailable:
                return Properties.Resources.UpdateAvailable;
            case AutoUpdaterState.DownloadingUpdates:
                return Properties.Resources.DownloadingUpdates;
            case AutoUpdaterState.ExtractingUpdates:
                return Properties.Resources.ExtractingUpdates;
            case AutoUpdaterState.InstallingUpdates:
                return Properties.Resources.InstallingUpdates;
            case AutoUpdaterState.FailedCheckForUpdates:
                return Properties.Resources.FailedCheckForUpdates;
            case AutoUpdaterState.FailedInstallUpdates:
                return Properties.Resources.FailedInstallUpdates;
            case AutoUpdaterState.ReadyToBeInstalled:
                return Properties.Resources.ReadyToBeInstalled;
            case AutoUpdaterState.Updated:
                return Properties.Resources.Updated;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// One-way only: writing a value back from the target throws.
    /// </summary>
    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// Disabled and Stopped steps show red and Ready shows green. Every in-progress step shows dark
/// orange. A null value leaves the target unchanged, and a step with no case throws
/// ArgumentOutOfRangeException.
/// </summary>
internal sealed class UpdateStepToColorConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        if (value == null)
            return Binding.DoNothing;

        switch ((UpdateStepOn)value)
        {
            case UpdateStepOn.Disabled:
            case UpdateStepOn.Stopped:
                return Brushes.Red;

            case UpdateStepOn.Ready:
                return Brushes.Green;

            case UpdateStepOn.Checking:
            case UpdateStepOn.Extracting:
            case UpdateStepOn.Installing:
            case UpdateStepOn.Prepare:
            case UpdateStepOn.Downloading:
            case UpdateStepOn.Stopping:
                return Brushes.DarkOrange;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}

/// <summary>
/// A null value passes through as null. Any non-string value fails the cast with
/// InvalidCastException.
/// </summary>
internal sealed class RtfToTextConverter : IValueConverter
{
    object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return RtfHelper.ToPlainText((string)value);
    }

    object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
