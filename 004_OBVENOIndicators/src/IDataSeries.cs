/*
 * Common contract for indexed chart series: a kind, a name, visibility, untyped item access, and
 * change notification.
 */
namespace OBVENO.Indicators
{
	using System.ComponentModel;

	public interface IDataSeries : INotifyPropertyChanged
	{
		DataSeriesType Type { get; }
		string Name { get; set; }
		int Count { get; }
		bool IsHidden { get; set; }

		event System.Action<int> Changed;

		object this[int index] { get; set; }

		void Clear();
	}
}
