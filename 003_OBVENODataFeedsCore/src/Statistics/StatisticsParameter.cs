/*
 * Base for one statistic. Process hands each round trip to the subclass's OnProcess and stores the
 * returned running value. Clear lets the subclass reset its own state through OnClear before
 * setting the value to 0. Subscribers hear of a change only when the value actually differs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;

namespace OBVENO.DataFeedsCore.Statistics
{
	public abstract class StatisticsParameter : INotifyPropertyChanged
	{
		private decimal _value;
		private PropertyChangedEventHandler _propertyChanged;

		public string Name
		{
			get
			{
				// Uses the DisplayNameAttribute's text, inherited ones included, and falls back to
				// the type name when there is none.
				var type = GetType();

				return type.GetCustomAttributes(typeof (DisplayNameAttribute), true)
					.OfType<DisplayNameAttribute>().FirstOrDefault()
					?.DisplayName ?? type.Name;
			}
		}

		public decimal Value
		{
			get { return _value; }
			private set
			{
				if (_value == value)
					return;

				_value = value;
				OnPropertyChanged(nameof(Value));
			}
		}

		protected abstract decimal OnProcess(HistoryMyTrade trade);

		public void Process(HistoryMyTrade trade)
		{
			if (trade == null)
				throw new ArgumentNullException(nameof(trade));

			// OnProcess sees one round trip per call, so any running total must live in the
			// subclass and be reset in OnClear.
			Value = OnProcess(trade);
		}

		public void Clear()
		{
			OnClear();
			Value = 0;
		}

		protected virtual void OnClear()
		{
		}

		public event PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				// Same compare-and-swap subscription loop as in StatisticsManager.
				PropertyChangedEventHandler handler, assumed;
				var propertyChanged = _propertyChanged;
				do
				{
					assumed = propertyChanged;

					handler = (PropertyChangedEventHandler)System.Delegate.Combine(assumed, value);
					propertyChanged = Interlocked.CompareExchange(ref _propertyChanged, handler, assumed);
				}
				while (propertyChanged != assumed);
			}
			remove
			{
				PropertyChangedEventHandler handler, assumed;
				var propertyChanged = _propertyChanged;
				do
				{
					assumed = propertyChanged;
					handler = (PropertyChangedEventHandler)System.Delegate.Remove(assumed, value);
					propertyChanged = Interlocked.CompareExchange(ref _propertyChanged, handler, assumed);
				}
				while (propertyChanged != assumed);
			}
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			var propertyChanged = _propertyChanged;

			if (propertyChanged == null)
				return;

			propertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
