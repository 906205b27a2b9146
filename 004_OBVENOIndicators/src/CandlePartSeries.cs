/*
 * Exposes one field of the candle creator's candles as a read-only decimal series with no storage
 * of its own. Count and the indexer read the creator's Candles list live, and creator events are
 * turned into Changed notices.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace OBVENO.Indicators
{
	public sealed class CandlePartSeries : BaseDataSeries<decimal>
	{
		private readonly ICandleCreator _candleCreator;
		private readonly Func<IndicatorCandle, decimal> _getValue;

		[IgnoreDataMember]
		[Browsable(false)]
		public override int Count
		{
			get { return _candleCreator.Candles.Count; }
		}

		public override decimal this[int index]
		{
			get { return _getValue(_candleCreator.Candles[index]); }
			set { throw new NotSupportedException(); }
		}

		public CandlePartSeries(ICandleCreator candleCreator, DataSeriesType type)
			: base(type + "(" + candleCreator.Name + ")", type)
		{
			if (candleCreator == null)
				throw new ArgumentNullException("candleCreator");

			// The series type picks the field selector; Bars yields 0 for every candle, and any
			// other type not listed is rejected.
			switch (type)
			{
				case DataSeriesType.Open:
					_getValue = c => c.Open;
					break;
				case DataSeriesType.High:
					_getValue = c => c.High;
					break;
				case DataSeriesType.Low:
					_getValue = c => c.Low;
					break;
				case DataSeriesType.Close:
					_getValue = c => c.Close;
					break;
				case DataSeriesType.Volume:
					_getValue = c => c.Volume;
					break;
				case DataSeriesType.Bars:
					_getValue = c => 0;
					break;
				default:
					throw new ArgumentOutOfRangeException("type");
			}

			_candleCreator = candleCreator;
			// New, changed and removed candles all go to one handler.
			_candleCreator.OnNewCandle += CandleCreatorOnNewCandle;
			_candleCreator.OnCandleChanged += CandleCreatorOnNewCandle;
			_candleCreator.OnRemoveCandle += CandleCreatorOnNewCandle;
		}

		private void CandleCreatorOnNewCandle(IndicatorCandle candle)
		{
			// Reports the last bar index, not the index of the candle the event carried; with 100
			// candles it reports 99.
			RaiseChanged(_candleCreator.Candles.Count - 1);
		}

		public IndicatorCandle GetCandle(int bar)
		{
			return _candleCreator.Candles[bar];
		}
	}
}
