/*
 * Abstract base for every chart data series. Subclasses supply Count and the typed indexer. The
 * base holds the name and series type and exposes an untyped indexer through IDataSeries. It
 * raises two kinds of notice: Changed with a bar index for data updates, and PropertyChanged for
 * setting edits.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace OBVENO.Indicators
{
	[DataContract]
	public abstract class BaseDataSeries<T> : IDataSeries, INotifyPropertyChanged
	{
		[Browsable(false)]
		[IgnoreDataMember]
		public abstract int Count { get; }

		public abstract T this[int index] { get; set; }

		[Browsable(false)]
		[DataMember]
		public DataSeriesType Type { get; private set; }

		private string _name;

		[Browsable(false)]
		[DataMember]
		public string Name
		{
			get { return _name; }
			set
			{
				// Skips the notice when the name is unchanged, so assigning the same text again
				// raises no PropertyChanged.
				if (_name == value)
					return;
				_name = value;
				RaisePropertyChanged("Name");
			}
		}

		/// <summary>
		/// The untyped view casts the incoming object to T, so a value of another type throws
		/// InvalidCastException.
		/// </summary>
		object IDataSeries.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }

		public event Action<int> Changed;

		protected BaseDataSeries(string name, DataSeriesType type)
		{
			if (name == null)
				throw new ArgumentNullException("name");

			Name = name;
			Type = type;
		}

		[Browsable(false)]
		public bool IsHidden { get; set; }

		protected void RaiseChanged(int bar)
		{
			var handler = Changed;

			if (handler != null)
				handler(bar);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RaisePropertyChanged(string propertyName)
		{
			var handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public virtual void Clear()
		{ }

		public override string ToString()
		{
			// при большом количестве слоёв призводительность падает из-за ToString(), поэтому перегружаем его и возвращаем пустую строчку
			return string.Empty;
		}
	}
}
