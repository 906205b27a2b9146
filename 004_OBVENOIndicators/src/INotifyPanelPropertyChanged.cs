/*
 * A change event for panel properties, separate from the usual PropertyChanged.
 */
using System.ComponentModel;

namespace OBVENO.Indicators
{
	public interface INotifyPanelPropertyChanged
	{
		event PropertyChangedEventHandler PanelPropertyChanged;
	}
}
