using System.Linq;
using System.Reflection;

namespace OBVENO.Indicators
{
	/// <summary>
	/// Candle and description helpers of indicators.
	/// </summary>
	public static class IndicatorExtensions
	{
		/// <summary>
		/// The candle of a bar, from the indicator's candle source, or from the chart's candles when
		/// the source is not a candle series.
		/// </summary>
		public static IndicatorCandle GetIndicatorCandle(this ExtendedIndicator indicator, int bar)
		{
			var series = indicator.SourceDataSeries as CandlePartSeries ?? indicator.DataProvider.CandlesDataSeries[0];
			return series.GetCandle(bar);
		}

		/// <summary>
		/// Name, then the values of the indicator's own [Parameter] properties in brackets, then
		/// the source series and the output series names.
		/// </summary>
		public static string GetDescription(this BaseIndicator indicator, bool name, bool parameters, bool source,
			bool dataSeries)
		{
			var description = name ? indicator.Name : string.Empty;

			if (parameters)
			{
				var values = indicator.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
					.Where(p => p.IsDefined(typeof(ParameterAttribute), true) &&
						!p.DeclaringType.IsAssignableFrom(typeof(Indicator)))
					.Select(p => p.GetValue(indicator, null))
					.ToArray();

				if (values.Length > 0)
					description += "(" + string.Join(", ", values) + ")";
			}

			if (source && indicator.SourceDataSeries != null)
				description += " " + indicator.SourceDataSeries.Name;

			if (dataSeries)
				description += " " + string.Join(", ", indicator.DataSeries.Select(s => s.Name));

			return description;
		}
	}
}
