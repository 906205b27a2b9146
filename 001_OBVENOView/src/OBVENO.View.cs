/*
 * Dialog for editing logger settings; one view model feeds both the window and its embedded logger
 * control, and OK or cancel closes it with a true or false dialog result.
 */
using System.Windows;
using Utils.Xaml;
using Utils.Xaml.Logging;

namespace OBVENO.View
{
	/// <summary>
	/// Interaction logic for LoggerSettingsWindow.xaml
	/// </summary>
	public partial class LoggerSettingsWindow : StyledWindow
	{
		public LoggerSettingsWindow()
		{
			this.InitializeComponent();
		}

		public LoggerSettingsViewModel Model
		{
			get { return (LoggerSettingsViewModel)this.DataContext; }
			set
			{
				this.DataContext = value;
				// The embedded control is given the same instance as the DataContext, so both edit
				// one model.
				this.LoggerControl.Model = value;
			}
		}

		private void OnOk(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
			this.Close();
		}

		private void OnCancellation(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}
	}
}
