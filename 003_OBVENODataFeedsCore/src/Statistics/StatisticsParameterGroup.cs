/*
 * Keeps three statistics of the same parameter type side by side: one fed every trade, one fed
 * only trades with positive open volume and one fed only trades with negative open volume. Change
 * notifications from each inner parameter are raised again as changes to Total, Long or Short, so
 * a bound view refreshes the matching value.
 */
namespace OBVENO.DataFeedsCore.Statistics
{
	using System;
	using System.ComponentModel;

	
	public class StatisticsParameterGroup<T> : IStatisticsParameterGroup, INotifyPropertyChanged where T : StatisticsParameter, new()
	{
		private readonly T total;
		private readonly T @long;
		private readonly T @short;

		public StatisticsParameterGroup()
		{
			this.total = new T();
			this.total.PropertyChanged += this.total_PropertyChanged;

			this.@long = new T();
			this.@long.PropertyChanged += this.long_PropertyChanged;

			this.@short = new T();
			this.@short.PropertyChanged += this.short_PropertyChanged;
		}

		/// <summary>
		/// Name comes from the total instance; the long and short instances are not consulted.
		/// </summary>
		public string Name => this.total.Name;

		public decimal Total => this.total.Value;

		public decimal Long => this.@long.Value;

		public decimal Short => this.@short.Value;

		public void Process(HistoryMyTrade trade)
		{
			if (trade == null)
				throw new ArgumentNullException(nameof(trade));

			this.total.Process(trade);

			// A trade with zero open volume reaches only the total.
			if (trade.OpenVolume > 0)
				this.@long.Process(trade);

			if (trade.OpenVolume < 0)
				this.@short.Process(trade);
		}

		public void Clear()
		{
			this.total.Clear();
			this.@long.Clear();
			this.@short.Clear();
		}
		
		#region INotifyPropertyChanged

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(string propertyName)
		{
			var handler = this.PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		private void total_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Any property change on the inner parameter is reported as Total, whatever property
			// name it carried.
			this.OnPropertyChanged(nameof(this.Total));
		}

		private void long_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnPropertyChanged(nameof(this.Long));
		}

		private void short_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			this.OnPropertyChanged(nameof(this.Short));
		}
		#endregion
	}
}
