/*
 * A read-only decimal view of one output series of an indicator, chosen by index. Count and values
 * are read live from that series, and its Changed events are forwarded. Its name is rebuilt as
 * indicator.series on every indicator property change.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace OBVENO.Indicators
{
	public class IndicatorSeries : BaseDataSeries<decimal>
	{
		[IgnoreDataMember]
		public Indicator Indicator { get; private set; }

		[IgnoreDataMember]
		public int SeriesId { get; private set; }

		[IgnoreDataMember]
		[Browsable(false)]
		public override int Count
		{
			get { return Indicator.DataSeries[SeriesId].Count; }
		}

		public override decimal this[int index]
		{
			// The underlying value is cast to decimal, so the chosen output must hold decimals.
			get { return (decimal)Indicator.DataSeries[SeriesId][index]; }
			set { throw new NotSupportedException(); }
		}

		public IndicatorSeries(Indicator indicator, int seriesId)
			: base(string.Format("{0}.{1}", indicator, indicator.DataSeries[seriesId].Name), DataSeriesType.Indicator)
		{
			if (indicator == null)
				throw new ArgumentNullException("indicator");

			Indicator = indicator;
			SeriesId = seriesId;
			Indicator.PropertyChanged += OnIndicatorPropertyChanged;
			Indicator.DataSeries[SeriesId].Changed += RaiseChanged;
		}

		private void OnIndicatorPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Name = string.Format("{0}.{1}", Indicator, Indicator.DataSeries[SeriesId].Name);
		}
	}
}
